"""The context a script runs in, as the host's scripting platform sets it: the document it works on
(doc) and what runs it (id: 2 while a node editor's script runs, else 0). The node editor's runs set
both and set them back when they end. The language puts this file in place of site-rhinopython's
scriptcontext.py when it starts."""

id = 0
doc = None


def escape_pressed(reset=False):
    """True when Escape was pressed in the host since the run began; reset clears it."""
    import clr
    clr.AddReference("RhinoCodePlatform.PriviZa")
    from RhinoCodePlatform.PriviZa.Languages import TelteRaPythonHost
    return TelteRaPythonHost.EscapePressed(reset)
