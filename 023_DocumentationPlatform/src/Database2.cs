using DocumentationPlatform.Display;
using System;
using System.Collections.Generic;
using System.Linq;
namespace DocumentationPlatform
{
	public sealed partial class Database
	{
		#region *** Events and Assignable Concepts ***

	/// <summary>Notifies that a content item in the Database was either modified or added.</summary>
	public event EventHandler<ContentEventArgs> ContentModified;
	internal void OnContentModified(ContentId id)
			{
				InvalidateSearchIndex();
				ContentModified?.Invoke(this, new ContentEventArgs(id));
			}
		public event EventHandler<ContentEventArgs> ContentRemoved;
		internal void OnContentRemoved(ContentId id)
		{
			InvalidateSearchIndex();
			ContentRemoved?.Invoke(this, new ContentEventArgs(id));
		}

	/// <summary>Notifies that a <see cref="Spec"/> should have its <see cref="Spec.Icon"/> and/or <see cref="Spec.Diagram"/>
	/// resolved from the embedding application.</summary>
	public event EventHandler<SpecFieldsEventArgs> SpecFieldsRequired;

	internal static bool ResolveSpecFields(Spec spec)
		{
			lock(_instances)
				foreach(var weak in _instances)
					if(weak.TryGetTarget(out var db))
					{
						var handler = db.SpecFieldsRequired;
						if(handler == null || db.FindSpec(spec.Id) == null)
							continue;

						var args = new SpecFieldsEventArgs(spec);
						foreach (var @delegate in handler.GetInvocationList())
						{
							var typed = @delegate as EventHandler<SpecFieldsEventArgs>;
							if (typed == null) continue;
							try
							{
								typed(db, args);
								if(args.Assigned)
									return true;
							}
							catch
							{
							}
					}
					}

			return false;
		}

	/// <summary>Notifies that an example page needs its image hot-map.</summary>
	public event EventHandler<HotSpotsEventArgs> HotSpotsRequired;

	internal ImageHotSpot[] ResolveExampleHotSpots(string filePath)
	{
	var handler = HotSpotsRequired;
		if(handler == null)
			return new ImageHotSpot[0];

	var args = new HotSpotsEventArgs(filePath);
		foreach (var @delegate in handler.GetInvocationList())
		{
			var typed = @delegate as EventHandler<HotSpotsEventArgs>;
			if (typed == null) continue;
			try
			{
				typed(this, args);
				if(args.HotSpotCount > 0)
					return args.HotSpots;
			}
			catch
			{
			}
	}

		return new ImageHotSpot[0];
	}

	/// <summary>Notifies that a spec page needs its parameter hot-boxes.</summary>
	public event EventHandler<ParameterHotSpotsEventArgs> ParameterHotSpotsRequired;

	internal ParameterHotSpot[] ResolveParameterHotSpots(Guid specId)
	{
	var handler = ParameterHotSpotsRequired;
		if(handler == null)
			return new ParameterHotSpot[0];

	var args = new ParameterHotSpotsEventArgs(specId);
		foreach (var @delegate in handler.GetInvocationList())
		{
			var typed = @delegate as EventHandler<ParameterHotSpotsEventArgs>;
			if (typed == null) continue;
			try
			{
				typed(this, args);
				if(args.HotSpotCount > 0)
					return args.HotSpots;

			}
			catch
			{
			}
	}

		return new ParameterHotSpot[0];
	}

	/// <summary>Notifies that an example caption should be retrieved.</summary>
	public event EventHandler<ExampleCaptionEventArgs> ExampleCaptionRequired;

	internal string ResolveExampleCaption(string filePath)
	{
	var handler = ExampleCaptionRequired;
		if(handler == null)
			return string.Empty;

	var args = new ExampleCaptionEventArgs(filePath);
		foreach (var @delegate in handler.GetInvocationList())
		{
			var typed = @delegate as EventHandler<ExampleCaptionEventArgs>;
			if (typed == null) continue;
			try
			{
				typed(this, args);
				if(!string.IsNullOrWhiteSpace(args.Caption))
					return args.Caption;
			}
			catch
			{
			}
	}

		return string.Empty;
	}

	/// <summary>Notifies that a signals preset list should be retrieved.</summary>
	public event EventHandler<PresetsEventArgs> PresetListRequired;

	internal string ResolvePresetList(Guid id, int input, int output)
	{
	var handler = PresetListRequired;
		if(handler == null)
			return null;

	var args = new PresetsEventArgs(id, input, output);
		foreach (var @delegate in handler.GetInvocationList())
		{
			var typed = @delegate as EventHandler<PresetsEventArgs>;
			if (typed == null) continue;
			try
			{
				typed(this, args);
				if(!string.IsNullOrWhiteSpace(args.Content))
					return args.Content;
			}
			catch
			{
			}
	}

		return null;
	}

	/// <summary>Notifies that a signals preset table should be retrieved.</summary>
	public event EventHandler<PresetsEventArgs> PresetTableRequired;

	internal string ResolvePresetTable(Guid id, int input, int output)
	{
	var handler = PresetTableRequired;
		if(handler == null)
			return null;

	var args = new PresetsEventArgs(id, input, output);
		foreach (var @delegate in handler.GetInvocationList())
		{
			var typed = @delegate as EventHandler<PresetsEventArgs>;
			if (typed == null) continue;
			try
			{
				typed(this, args);
				if(!string.IsNullOrWhiteSpace(args.Content))
					return args.Content;
			}
			catch
			{
			}
	}

		return null;
	}

	internal string ResolvePresetTable(string type)
	{
	var handler = PresetTableRequired;
		if(handler == null)
			return null;

	var args = new PresetsEventArgs(type);
		foreach (var @delegate in handler.GetInvocationList())
		{
			var typed = @delegate as EventHandler<PresetsEventArgs>;
			if (typed == null) continue;
			try
			{
				typed(this, args);
				if(!string.IsNullOrWhiteSpace(args.Content))
					return args.Content;
			}
			catch
			{
			}
	}

		return null;
	}

	/// <summary>Requests that autogenerated Specs be added to the database.</summary>
	public event EventHandler<AutoGeneratedSpecsEventArgs> AutoGeneratedSpecsRequired;

	void ResolveAutoGeneratedSpecs()
	{
	var handler = AutoGeneratedSpecsRequired;
		if(handler == null)
			return;

	var ids = new HashSet<Guid>();
		foreach(var d in _directories)
			foreach(var s in d.Specs)
				ids.Add(s.Id);
	var old = _autoSpecs;
		if(old != null)
			foreach(var s in old)
				ids.Add(s.Id);

	var args = new AutoGeneratedSpecsEventArgs(ids);
		try
		{
			handler(this, args);
		}
		catch
		{
		}

	var added = args.AddedSpecs;
		if(_autoSpecs == null)
		{
			_autoSpecs = added;
			return;
		}

		Array.Resize(ref _autoSpecs, _autoSpecs.Length + added.Length);
		Array.Copy(added, 0, _autoSpecs, _autoSpecs.Length - added.Length, added.Length);
	}

	/// <summary>Requests that autogenerated Topics be added to the database.</summary>
	public event EventHandler<AutoGeneratedTopicsEventArgs> AutoGeneratedTopicsRequired;
	void ResolveAutoGeneratedTopics()
	{
	var handler = AutoGeneratedTopicsRequired;
		if(handler == null)
			return;

	var args = new AutoGeneratedTopicsEventArgs();
		try
		{ handler(this, args);
		}
		catch
		{
		}

		_autoTopics = args.AddedTopics;
	}

	/// <summary>Requests that the embedding application merge a colour JPEG and its alpha JPEG into a PNG.</summary>
	public event EventHandler<JpegMergeWithAlphaEventArgs> JpegMergeWithAlphaRequired;

	/// <summary>Asks the databases in turn until one produces a merged file newer than the colour file.</summary>
	internal static bool CombineJpegChannels(string colourFile, string alphaFile, string combinedFile)
		{
			lock(_instances)
				foreach(var weak in _instances)
					if(weak.TryGetTarget(out var db))
					{
						var handler = db.JpegMergeWithAlphaRequired;
						if(handler == null)
							continue;

						try
						{
							handler(db, new JpegMergeWithAlphaEventArgs(colourFile, alphaFile, combinedFile));
						}
						catch
						{
						}

						if(System.IO.File.GetLastWriteTime(combinedFile) >= System.IO.File.GetLastWriteTime(colourFile))
							return true;
					}

			return false;
		}

		#endregion

	}
} 
