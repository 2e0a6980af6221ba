/*
 * Holds the now-playing state that SageMonitor overwrites on each poll, keeping every value in a
 * plain stored field. Duration is worked out from the two times, while CurrentPosition is stored
 * exactly as the monitor set it.
 */
using System;

namespace TalteTix {
	public class NowPlayingInformation : IRecording {
		#region IRecording
		private string deviceNameValue,
			channelValue,
			episodeValue,
			showValue;

		private DateTime endTimeValue,
			startTimeValue;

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
		/// <summary>
		/// End minus start, so 10:00 to 10:30 gives 00:30:00; when neither time was sent, both are
		/// DateTime.MinValue and the result is zero.
		/// </summary>
		public TimeSpan Duration {
			get {
				return endTimeValue.Subtract(startTimeValue);
			}
		}
		#endregion
		
		private string typeValue,
			artistValue,
			stateValue;

		private TimeSpan currentPositionValue;

		public string Type {
			get {
				return typeValue;
			}
			set {
				typeValue = value;
			}
		}
		public string Artist {
			get {
				return artistValue;
			}
			set {
				artistValue = value;
			}
		}
		/// <summary>
		/// Stored as given; the monitor sets it to the reported position time minus StartTime.
		/// </summary>
		public TimeSpan CurrentPosition {
			get {
				return currentPositionValue;
			}
			set {
				currentPositionValue = value;
			}
		}
		public string State {
			get {
				return stateValue;
			}
			set {
				stateValue = value;
			}
		}
	}
}
