public delegate void OnPausedDelayComplete ();
