# Defines __ironpy_tracefunc__, the function the runtime hands to sys.settrace: it reports every
# event of the script (__id__) to IronPythonTracer, which maps lines back through __transformers__.
def __ironpy_maketrace__(code_id, transformers):
    import clr
    clr.AddReference("Rhino.Runtime.Code.Languages.IronPython2")
    from Rhino.Runtime.Code.Languages.IronPython2 import IronPythonTracer

    def trace(frame, event, arg):
        except_id = except_message = except_trace = None
        if event == "exception":
            except_type, except_value, tb = arg
            except_id = except_type.__name__
            except_message = str(except_value)
            lines = []
            while tb is not None:
                lines.append('  File "%s", line %d, in %s' % (tb.tb_frame.f_code.co_filename, tb.tb_lineno, tb.tb_frame.f_code.co_name))
                tb = tb.tb_next
            except_trace = "\n".join(lines)
        IronPythonTracer.Trace(code_id, frame, event, str(id(frame)), arg, transformers, except_id, except_message, except_trace)
        return trace

    return trace

__ironpy_tracefunc__ = __ironpy_maketrace__(__id__, __transformers__)
del __ironpy_maketrace__
