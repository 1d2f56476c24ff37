/*
 * Input is value 0, so an unset Side field reads as Input.
 */
namespace Grasshopper2.Components;

public enum Side { Input, Output }
