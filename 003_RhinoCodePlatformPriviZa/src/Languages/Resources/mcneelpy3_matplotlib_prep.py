"""Points matplotlib at the runtime's matplotlibrc (in the runtime's folder, written when the
language starts), which picks the host's backend (backend_eto, in site-interop)."""
import os

os.environ["MATPLOTLIBRC"] = os.path.join(r"{0}", "matplotlibrc")
