/*
 * Holds one tuner's recording, refreshed in place by SageMonitor on each poll; LCDSmartie also
 * returns a fresh instance for out-of-range tuner numbers, whose fields are then null or MinValue.
 */
using System;

namespace TalteTix {
	public class RecordingInformation : IRecording {
		private string deviceNameValue,
			channelValue,
			episodeValue,
			showValue;

		public string DeviceName {
			get {
				return deviceNameValue;
			}
			set {
				deviceNameValue = value;
			}
		}
		public string Show {
			get {
				return showValue;
			}
			set {
				showValue = value;
			}
		}
		public string Episode {
			get {
				return episodeValue;
			}
			set {
				episodeValue = value;
			}
		}
		public string Channel {
			get {
				return channelValue;
			}
			set {
				channelValue = value;
			}
		}

		private DateTime endTimeValue,
			startTimeValue;

		public DateTime StartTime {
			get {
				return startTimeValue;
			}
			set {
				startTimeValue = value;
			}
		}
		public DateTime EndTime {
			get {
				return endTimeValue;
			}
			set {
				endTimeValue = value;
			}
		}
		public TimeSpan Duration {
			get {
				return endTimeValue.Subtract(startTimeValue);
			}
		}
		/// <summary>
		/// Worked out from the clock rather than stored: the time since the start, read as UTC, or
		/// zero when no start time was sent; values assigned here are not kept.
		/// </summary>
		public TimeSpan CurrentPosition {
			get {
				if(DateTime.Compare(startTimeValue, DateTime.MinValue) == 0) {
					return TimeSpan.Zero;
				}
				return DateTime.UtcNow.Subtract(startTimeValue);
			}
			set {
				
			}
		}
	}
}
