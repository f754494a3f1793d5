/*
 * Declares the entry-point delegate and a callback taking a float progress and an int tick count.
 */
using System;

namespace aldeTor
{
    public delegate void MainFunc(String[] args);
    public delegate void LoadingProgressCB(float progress, int ticks);
}
