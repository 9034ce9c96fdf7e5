/*
 * A countdown that runs an optional callback once when its time reaches zero. Set Time to start
 * it, call Update with elapsed time each frame; Reset stops it without firing the callback.
 */
using System;

namespace Assets.Plugins.GameModel
{
  class TimerWithAction: IDisposable
  {
    float _time;
    public Action Action;
    
    #region Public Functions

    public TimerWithAction()
    {
    } // TimerWithAction

    public float Time
    {
      get
      {
        return _time;
      }
      set
      {
        _time = value;
      }
    } // Time

    public bool IsInProgress { get { return _time > 0; } }

    /// <summary>
    /// Returns true only on the call that crosses zero: Time 0.5 and deltaTime 0.7 give -0.2,
    /// clamped to 0, then Action runs.
    /// </summary>
    internal bool Update(float deltaTime)
    {
      if(_time > 0)
      {
        _time -= deltaTime;
        if(_time <= 0)
        {
          // Clamping ends IsInProgress, so later updates do nothing until Time is set again.
          _time = 0;
          if(Action != null)
            Action();

          return true;
        }
      }

      return false;
    } // Update

    internal void Reset()
    {
      _time = 0;
    } // Reset

    public void Dispose()
    {
      Action = null;
    } // Dispose

    #endregion

  } // TimerWithAction
} // Assets.Plugins.GameModel
