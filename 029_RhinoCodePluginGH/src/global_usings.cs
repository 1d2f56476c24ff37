global using Rhino.Runtime.Code;
global using Rhino.Runtime.Code.Execution;
global using System;
global using System.Collections;
global using System.Collections.Generic;
