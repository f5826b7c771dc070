namespace Ixvevo.WsdDiscovery.Interfaces
{
    using System;

    /// <summary>
    /// This interface is used to abstract out the system timer.
    /// </summary>
    public interface IWsdTimer
    {
        /// <summary>
        /// Gets or sets the time from when the timer is enalbed to when the tick event is fired.
        /// This cannot be changed once the timer has been stareted.
        /// </summary>
        TimeSpan Interval { get; set; }

        /// <summary>
        /// Gets a value indicating whether the time is enabled (started) or disabled (stopped).
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Gets or sets an object for the program to store data with the timer.
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// Occurs when the timer expires. Must have an object argument for the IWin32 UWP timer.
        /// </summary>
        event EventHandler<object> Tick;

        /// <summary>
        /// Starts the time and allows it to run. Note that it cannot be stopped or started while running.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the timer and prevents it from running.
        /// </summary>
        void Stop();
    }
}
