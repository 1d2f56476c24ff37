/*
 * Event data for specs loaded from a Database, holding the caller's list plus a set of their ids
 * so later Load calls skip nulls and repeated ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DocumentationPlatform
{
	public sealed class SpecsLoadedEventArgs : EventArgs
	{
		private readonly List<Spec> _specs;
		private readonly HashSet<Guid> _ids = new HashSet<Guid>();
		
		public SpecsLoadedEventArgs(Database database, List<Spec> specs)
		{
			Database = database ?? throw new ArgumentNullException(nameof(database));
			_specs = specs ?? throw new ArgumentNullException(nameof(specs));
			
			_ids.UnionWith(specs.Select(s => s.Id));
		}

		public Database Database { get; }

		public IEnumerable<Spec> Specs => _specs;
		
		public bool IsLoaded(Guid id) => _ids.Contains(id);

		public bool Load(Spec spec)
		{
			if (spec == null)
				return false;
			
			if (!_ids.Add(spec.Id))
				return false;

			// The database is told before the spec joins the list, and a repeated id reaches
			// neither.
			Database.OnSpecLoaded(spec);
			_specs.Add(spec);
			
			return true;
		}
	}
}
