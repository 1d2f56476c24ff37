# The standard library's __future__ module, as far as the runtime uses it: the future statement
# IronPythonFutureTransformer puts before a script run with exclusive streams imports print_function.
# Each feature names the release where it became optional and the one where it is mandatory.

class _Feature(object):
    def __init__(self, optionalRelease, mandatoryRelease):
        self.optional = optionalRelease
        self.mandatory = mandatoryRelease

print_function = _Feature((2, 6, 0, "alpha", 2), (3, 0, 0, "alpha", 0))
