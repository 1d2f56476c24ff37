/*
 * Keeps mouse states ordered by their Time, with a parallel list of those times so lookups can
 * binary-search them. Add appends a state that is not older than the last one and otherwise
 * inserts it at its sorted position. The Clear overloads that take an argument trim only the
 * middle of the history and keep the first state, so distances from First still measure from the
 * gesture's start.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.Flex
{
  public class MouseStateHistory
  {
    private readonly List<MouseState> _states = new List<MouseState>(1000);
    /// <summary>
    /// Mirrors _states index for index; every add, insert and removal touches both lists so a
    /// binary search over times lines up with the states.
    /// </summary>
    private readonly List<DateTime> _times = new List<DateTime>(1000);

    public int Count { get { return this._states.Count; } }

    public MouseState this[Int32 index]
    {
      get { return this._states[index]; }
    }

    public MouseState First
    {
      get
      {
        if (this._states.Count == 0)
          return null;

        return this._states[0];
      }
    }

    public MouseState Last
    {
      get
      {
        if (this._states.Count == 0)
          return null;

        return this._states[this._states.Count - 1];
      }
    }

    /// <summary>
    /// Gets the straight-line control space distance between
    /// the first and last states in this history.
    /// </summary>
    public Single ControlSpaceDistance
    {
      get
      {
        if (this._states.Count == 0)
          return 0.0f;

        return this.First.ControlSpaceDistance(this.Last);
      }
    }

    /// <summary>
    /// Gets the straight-line content space distance between
    /// the first and last states in this history.
    /// </summary>
    public Single ContentSpaceDistance
    {
      get
      {
        if (this._states.Count == 0)
          return 0.0f;

        return this.First.ContentSpaceDistance(this.Last);
      }
    }

    /// <summary>
    /// Gets the maximum straight-line. control space distance seen
    /// in this history.
    /// </summary>
    public Single ControlSpaceMaxDistance
    {
      get
      {
        // The loop compares squared distances from the first state only and takes one square root
        // at the end, e.g. a first point (0,0) with later points (3,4) and (6,8) gives squares 25
        // and 100, so the result is 10.
        if (this._states.Count < 2)
          return 0.0f;

        float maxDist = 0.0f;
        float own_x = this._states[0].ControlPoint.X;
        float own_y = this._states[0].ControlPoint.Y;

        for (int i = 1; i < this._states.Count; ++i)
        {
          float other_x = this._states[i].ControlPoint.X;
          float other_y = this._states[i].ControlPoint.Y;

          float dX = other_x - own_x;
          float dY = other_y - own_y;

          float len = (dX * dX) + (dY * dY);

          if (len > maxDist)
            maxDist = len;
        }

        if (maxDist <= 0.0f)
          return maxDist;

        return (Single) Math.Sqrt(maxDist);
      }
    }

    /// <summary>
    /// Gets the maximum straight-line. content space distance seen
    /// in this history.
    /// </summary>
    public Single ContentSpaceMaxDistance
    {
      get
      {
        if (this._states.Count < 2)
          return 0.0f;

        float maxDist = 0.0f;
        float own_x = this._states[0].ContentPoint.X;
        float own_y = this._states[0].ContentPoint.Y;

        for (int i = 1; i < this._states.Count; ++i)
        {
          float other_x = this._states[i].ContentPoint.X;
          float other_y = this._states[i].ContentPoint.Y;

          float dX = other_x - own_x;
          float dY = other_y - own_y;

          float len = (dX * dX) + (dY * dY);

          if (len > maxDist)
            maxDist = len;
        }

        if (maxDist <= 0.0f)
          return maxDist;

        return (Single) Math.Sqrt(maxDist);
      }
    }

    public void Clear()
    {
      this._states.Clear();
      this._times.Clear();
    }

    /// <summary>
    /// Removes the states recorded before the specified time, but keeps the first.
    /// </summary>
    public void Clear(DateTime time)
    {
      // A -1 means every time is older than the cutoff, so all states after the first go; an index
      // of 0 removes nothing. E.g. times t0 to t4 with a cutoff between t2 and t3 gives index 3,
      // removing states 1 and 2.
      var index = this.FindIndexAfter(time);
      if (index < 0)
        index = this._states.Count;
      if (index < 1)
        return; // We're not removing and overwriting the head.

      this._states.RemoveRange(1, index - 1);
      this._times.RemoveRange(1, index - 1);
    }

    public void Clear(Int32 amount)
    {
      int count = this.Count;

      // Keeps the first state plus the newest amount states, e.g. 10 states with amount 3 removes
      // indices 1 to 6 and leaves 0, 7, 8 and 9.
      if (count <= amount)
        return;

      this._states.RemoveRange(1, count - amount - 1);
      this._times.RemoveRange(1, count - amount - 1);
    }

    public Int32 FindIndexAfter(DateTime time)
    {
      // BinarySearch returns a matching index or the complement of the first larger element's
      // index; -1 is returned when no time is at or after the given one.
      var index = this._times.BinarySearch(time);

      if (index >= 0)
        return index;

      index = ~index;

      if (index == this._states.Count)
        return -1; //There is no such index, times are all too old.

      return index;
    }

    public Int32 FindIndexBefore(DateTime time)
    {
      if (this._states.Count == 0)
        return -1;

      var index = this.FindIndexAfter(time);

      // With no time at or after the cutoff the last state is the latest before it; otherwise the
      // preceding index is used, which is -1 when the found index is 0.
      if (index < 0)
        return this._states.Count - 1;
      else
        return index - 1;
    }

    public void Add(MouseState state)
    {
      if (state is null)
        throw new ArgumentNullException("state");

      if (this._states.Count == 0)
      {
        this._states.Add(state);
        this._times.Add(state.Time);
        return;
      }

      // Equal times append, so states sharing a timestamp keep arrival order.
      if (state.Time >= this.Last.Time)
      {
        this._states.Add(state);
        this._times.Add(state.Time);
        return;
      }

      int index = this.FindIndexAfter(state.Time);

      if (index < 0)
        index = this.Count;

      this._states.Insert(index, state);
      this._times.Insert(index, state.Time);
    }
  }
}
