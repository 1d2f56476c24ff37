/*
 * Keeps one current model of type T, calling the begin callback when a model is adopted and the
 * end callback when it is released. CacheMaybe swaps models only when the reference changes, and
 * any non-T input, including null, drops the current model.
 */
using System;


namespace Rhino.Runtime.Code.Editor.Aspects
{

  public class AspectCache<T> : Aspect
  {

    protected readonly Action<T> m_beg;
    protected readonly Action<T> m_end;
    protected T m_model;


    public AspectCache(Action<T> begin, Action<T> end)
    {
      m_beg = begin;
      m_end = end;
    }

    public void CacheMaybe(object model)
    {
      if (model is T local)
      {
        // Reference-only comparison.
        if ((object)m_model == (object)local)
        {
          return; // Do nothing.
        }

        // Switcheroo.
        EndModel(m_model);
        // The outgoing model is ended before the field is overwritten, so the end callback still
        // receives the old instance.
        m_model = local;
        BeginModel(m_model);
      }
      else
      {
        Drop();
      }
    }

    public void Drop()
    {
      EndModel(m_model);
      m_model = default;
    }

    protected void BeginModel(T model)
    {
      if (model != null)
      {
        m_beg(model);
      }
    }

    protected void EndModel(T model)
    {
      if (model != null)
      {
        m_end(model);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        Drop();
      }
      base.Dispose(disposing);
    }

  }

}
