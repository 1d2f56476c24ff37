/*
 * Builds one edge of the type-conversion diagram: the link between two end points, the conversion
 * that runs from source to target, and optionally the conversion that runs back. The edge's curve
 * is fixed once in the constructor from the two end-point locations. TooltipContent turns the one
 * or two conversions into an icon, a caption and a message. The hover flag drives a fast ease-out
 * animation that the diagram reads each frame through HoverFactor.
 */
using Eto.Drawing;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Icon;

using static Grasshopper2.Prose;

using System;
using System.Linq;
using System.Text;

namespace Grasshopper2.Types.Conversion;

sealed class ConversionConnection
{
	public ConversionConnection(ConversionEndPoint source, ConversionEndPoint target, ConversionAction action)
	{
		Source = source;
		Target = target;

		Forwards = action;

		// The two inner control points sit at a third of each end's position. The diagram is
		// centred on the origin, so the curve bows in towards the middle instead of running
		// straight across.
		var a = Source.Location;
		var b = Target.Location;
		var c = a / 3;
		var d = b / 3;
		Path = new BezierF(a, c, d, b);
	}

	public ConversionEndPoint Source { get; }
	public ConversionEndPoint Target { get; }

	public BezierF Path { get; }

	public ConversionAction Forwards { get; }
	/// <summary>
	/// Filled in after construction by the diagram when it finds a conversion in the opposite
	/// direction. While it is null the edge is one-way.
	/// </summary>
	public ConversionAction? Backwards { get; set; }

	public bool Selected { get; set; }

	/// <summary>
	/// A one-way edge gives a caption such as "A to B; a fair conversion." and uses the forward
	/// explanation as the message. A two-way edge gives a single caption plus two paragraphs, one
	/// for each direction, split by a blank line.
	/// </summary>
	public void TooltipContent(out IIcon icon, out string caption, out string message)
	{
		string adjective(Merit merit)
		{
			return merit.ToString().ToLowerInvariant();
		}
		IIcon meritIcon(Merit merit)
		{
			switch (merit)
			{
				case Merit.Direct:
					return AbstractIcon.FromName("ConversionDirect");

				case Merit.Fair:
					return AbstractIcon.FromName("ConversionFair");

				case Merit.Plausible:
					return AbstractIcon.FromName("ConversionPlausible");

				case Merit.Strange:
					return AbstractIcon.FromName("ConversionStrange");

				case Merit.Weird:
					return AbstractIcon.FromName("ConversionWeird");

				default:
					return AbstractIcon.FromName("ConversionZilch");
			}
		}

		if (Backwards is null)
		{
			icon = meritIcon(Forwards.Merit);

			var sourceA = Naming.Format(Forwards.SourceType, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Upper);
			var targetA = Naming.Format(Forwards.TargetType, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Upper);
			caption = sourceA + " to " + targetA + "; a " +
				adjective(Forwards.Merit) + " conversion.";

			message = Forwards.Explanation;
		}
		else
		{
			// The icon reflects whichever of the two merits has the larger integer value. For
			// example, Fair and Weird give the Weird icon.
			icon = meritIcon((Merit)Math.Max((int)Forwards.Merit, (int)Backwards.Merit));

			var sourceB = Naming.Format(Forwards.SourceType, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Upper);
			var targetB = Naming.Format(Forwards.TargetType, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Upper);
			caption = sourceB + " to and from " + targetB + "; a bidirectional conversion.";

			var sb = new StringBuilder();
			sb.AppendLine("From " + sourceB.ToLowerInvariant() + " to " + targetB.ToLowerInvariant() + " is a " +
				adjective(Forwards.Merit) + " conversion.");
			sb.AppendLine(Forwards.Explanation);
			sb.AppendLine();
			sb.AppendLine("From " + targetB.ToLowerInvariant() + " to " + sourceB.ToLowerInvariant() + " is a " +
				adjective(Backwards.Merit) + " conversion.");
			sb.Append(Backwards.Explanation);
			message = sb.ToString();
		}
	}

	#region Animation

	Animated<float> _hover = Animators.Finished(0F, Duration.Fast, Motion.EaseOut);

	/// <summary>
	/// The getter is true only once the animation's Value1 equals 1. The setter feeds a target of 1
	/// or 0 into the animated value.
	/// </summary>
	public bool Hover { get => _hover.Value1 == 1F; set => _hover += value ? 1F : 0F; }
	public float HoverFactor(Context context) => context.Animate(_hover);

	#endregion Animation
}
