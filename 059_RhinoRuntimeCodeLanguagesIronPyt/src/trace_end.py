# Removes what trace_begin.py defined in the script's scope.
del __ironpy_tracefunc__
