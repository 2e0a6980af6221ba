/*
 * Shared fields of now-playing and tuner recordings, so the LCD functions can read either one by a
 * single tuner number.
 */
using System;

namespace TalteTix {
    public interface IRecording {

        string Show { get; set; }
        string Episode { get; set; }

        string Channel { get; set; }

        DateTime StartTime { get; set; }

        DateTime EndTime { get; set; }

        TimeSpan Duration { get; }

        TimeSpan CurrentPosition { get; set; }
    }
}
