# Compiles the python files of __library__ into one assembly under __buildpath__ and answers its
# path in __dllpath__.
import clr
from System.IO import Path
__dllpath__ = Path.Combine(__buildpath__, __library__.Name + ".dll")
clr.CompileModules(__dllpath__, *[code.Uri.LocalPath for code in __library__.GetCodes()])
