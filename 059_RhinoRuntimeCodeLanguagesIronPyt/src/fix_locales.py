# Sets the python locale to the host's culture (__pylocale__: "C" or a tag such as "en_US").
import _locale
_locale.setlocale(_locale.LC_ALL, __pylocale__)
