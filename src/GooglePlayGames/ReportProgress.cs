/*
 * Shape of an achievement progress report: an id, a progress value and a success callback.
 */
using System;

namespace GooglePlayGames
{
    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
