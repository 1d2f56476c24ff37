"""Modules of the node editor's Python scripts (the scripting platform lays this package out for both
Python languages and puts it on their search path)."""
