/*
 * Declares the two episode kinds as an internal enumeration.
 */
namespace GrasshopperPlugin.MessagePump;

internal enum EpisodeKind
{
    /// <summary>
    /// Value 0, so default(EpisodeKind) is this member.
    /// </summary>
    PaintStarved,

    PumpBlocked,
}
