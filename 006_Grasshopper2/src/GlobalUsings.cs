// Make global using directives for the Rhino namespaces.
global using global::Rhino;
global using global::Rhino.Geometry;
global using global::Rhino.Collections;
global using global::Rhino.Display;
