/*
 * Holds the display strings for a countdown screen and raises PropertyChanged so bound views
 * refresh. Outside the designer, the constructor starts a never-ending background loop that every
 * half second queues CalculateCountdown and CalculateCurrentDebt onto the UI dispatcher. It also
 * starts a DataAcquisition refresh, whose UpdateComplete event clears IsUpdating. The displayed
 * debt is extrapolated from baseDebt and NationalDebtLastDate, which SetNationalDebt,
 * NationalDebtLastDate and LoadLastValues fill. SaveCurrentValues and LoadLastValues share a
 * six-element object array in isolated storage, so their indexes must stay in step.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using BrendanGrant.WP7.Common.MobileServices;
using System.Windows.Threading;
using System.IO.IsolatedStorage;

namespace BrendanGrant.WP7.TheObamaCountdown
{
	public class CountdownObjectModel : INotifyPropertyChanged
	{
		/// <summary>
		/// These strings double as the PropertyChanged names, so each must match its property name
		/// exactly or bindings will not refresh.
		/// </summary>
		public static class DataPointNames
		{
			public static string ApprovalRating = "ApprovalRating";
			public static string NationalDebt = "NationalDebt";
			public static string GasPrices = "GasPrices";
			public static string UnemploymentRate = "UnemploymentRate";
			public static string TimeTilEndOfTerm = "TimeTilEndOfTerm";
			public static string NationalDebtLastDate = "NationalDebtLastDate";
			public static string GolfRounds = "GolfRounds";
			public static string ApprovalRatingDelta = "ApprovalRatingDelta";
			public static string NationalDebtDelta = "NationalDebtDelta";
			public static string GasPricesDelta = "GasPricesDelta";
			public static string UnemploymentRateDelta = "UnemploymentRateDelta";
			public static string GolfRoundsDelta = "GolfRoundsDelta";
		}

		/// <summary>
		/// Fixed UTC instant that CalculateCountdown counts down to by subtracting DateTime.UtcNow.
		/// </summary>
		private DateTime inaugurationDay = new DateTime(2013, 1, 20, 17, 0, 0, DateTimeKind.Utc);
		/// <summary>
		/// Dollars added per elapsed second; for example, 10 seconds past NationalDebtLastDate adds
		/// 393,149.80 to baseDebt.
		/// </summary>
		private double debtPerSecond = 39314.98;

		/// <summary>
		/// Placeholder for the main figures; the delta properties and GolfRounds are not set to it
		/// and stay null until assigned.
		/// </summary>
		private const string EmptyValue = "--";

		private string approvalRating;
		public string ApprovalRating
		{
			get { return approvalRating; }
			set
			{
				// The equality guard matters because the half-second loop reassigns values every
				// tick, and only real changes should notify bindings.
				if (approvalRating != value)
				{
					approvalRating = value;
					this.OnNotifyPropertyChanged(DataPointNames.ApprovalRating);
				}
			}
		}

		private string approvalRatingDelta;
		public string ApprovalRatingDelta
		{
			get { return approvalRatingDelta; }
			set
			{
				if (approvalRatingDelta != value)
				{
					approvalRatingDelta = value;
					this.OnNotifyPropertyChanged(DataPointNames.ApprovalRatingDelta);
				}
			}
		}

		private string nationalDebt;
		public string NationalDebt
		{
			get { return nationalDebt; }
			set
			{
				if (nationalDebt != value)
				{
					nationalDebt = value;
					this.OnNotifyPropertyChanged(DataPointNames.NationalDebt);
				}
			}
		}

		private string nationalDebtDelta;
		public string NationalDebtDelta
		{
			get { return nationalDebtDelta; }
			set
			{
				if (nationalDebtDelta != value)
				{
					nationalDebtDelta = value;
					this.OnNotifyPropertyChanged(DataPointNames.NationalDebtDelta);
				}
			}
		}
		
		/// <summary>
		/// Reads the feed's dot-decimal figure whatever the phone's region, and throws on text
		/// double.Parse cannot read; the parsed figure becomes the base that
		/// CalculateCurrentDebt extrapolates from.
		/// </summary>
		internal void SetNationalDebt(string innerValue)
		{
			this.baseDebt = double.Parse(innerValue, System.Globalization.CultureInfo.InvariantCulture);
		}

		private DateTime nationalDebtLastDate;
		public DateTime NationalDebtLastDate
		{
			get { return nationalDebtLastDate; }
			set
			{
				if (nationalDebtLastDate != value)
				{
					nationalDebtLastDate = value;
					this.OnNotifyPropertyChanged(DataPointNames.NationalDebtLastDate);
				}
			}
		}

		/// <summary>
		/// Zero means no debt figure yet, and CalculateCurrentDebt does nothing while it stays
		/// zero.
		/// </summary>
		private double baseDebt;

		private string gasPrices;
		public string GasPrices
		{
			get { return gasPrices; }
			set
			{
				if (gasPrices != value)
				{
					gasPrices = value;
					this.OnNotifyPropertyChanged(DataPointNames.GasPrices);
				}
			}
		}

		private string gasPricesDelta;
		public string GasPricesDelta
		{
			get { return gasPricesDelta; }
			set
			{
				if (gasPricesDelta != value)
				{
					gasPricesDelta = value;
					this.OnNotifyPropertyChanged(DataPointNames.GasPricesDelta);
				}
			}
		}

		private string timeTilEndOfTerm;
		public string TimeTilEndOfTerm
		{
			get { return timeTilEndOfTerm; }
			set
			{
				if (timeTilEndOfTerm != value)
				{
					timeTilEndOfTerm = value;
					this.OnNotifyPropertyChanged(DataPointNames.TimeTilEndOfTerm);
				}
			}
		}

		private string unemploymentRate;
		public string UnemploymentRate
		{
			get { return unemploymentRate; }
			set
			{
				if (unemploymentRate != value)
				{
					unemploymentRate = value;
					this.OnNotifyPropertyChanged(DataPointNames.UnemploymentRate);
				}
			}
		}

		private string unemploymentRateDelta;
		public string UnemploymentRateDelta
		{
			get { return unemploymentRateDelta; }
			set
			{
				if (unemploymentRateDelta != value)
				{
					unemploymentRateDelta = value;
					this.OnNotifyPropertyChanged(DataPointNames.UnemploymentRateDelta);
				}
			}
		}

		private bool isUpdating;
		public bool IsUpdating
		{
			get { return isUpdating; }
			set
			{
				if (isUpdating != value)
				{
					isUpdating = value;
					this.OnNotifyPropertyChanged("IsUpdating");
				}
			}
		}

		private string golfRounds;
		public string GolfRounds
		{
			get { return golfRounds; }
			set
			{
				if (golfRounds != value)
				{
					golfRounds = value;
					this.OnNotifyPropertyChanged(DataPointNames.GolfRounds);
				}
			}
		}

		private string golfRoundsDelta;
		public string GolfRoundsDelta
		{
			get { return golfRoundsDelta; }
			set
			{
				if (golfRoundsDelta != value)
				{
					golfRoundsDelta = value;
					this.OnNotifyPropertyChanged(DataPointNames.GolfRoundsDelta);
				}
			}
		}

		private Thread updateThread;
		private DataAcquisition dataAcquisition;

		public CountdownObjectModel()
		{
			this.ApprovalRating = EmptyValue;
			this.GasPrices = EmptyValue;
			this.NationalDebt = EmptyValue;
			this.TimeTilEndOfTerm = EmptyValue;
			this.UnemploymentRate = EmptyValue;

			// In the design tool no thread or fetch starts, so dataAcquisition stays null there.
			if (!DesignerProperties.IsInDesignTool)
			{
				this.updateThread = new Thread(
					new ThreadStart(UpdateThreadStart)
				);
				this.updateThread.Start();

				this.dataAcquisition = new DataAcquisition(this);
				this.dataAcquisition.UpdateComplete += new EventHandler(dataAcquisition_UpdateComplete);
				this.dataAcquisition.Refresh();
				this.IsUpdating = true;
			}

			// Restores saved figures over the placeholders, including baseDebt and the debt date,
			// so debt extrapolation can run before fresh data arrives.
			this.LoadLastValues();
		}

		void dataAcquisition_UpdateComplete(object sender, EventArgs e)
		{
			this.IsUpdating = false;
		}

		/// <summary>
		/// BeginInvoke only queues the work and returns, so property changes run on the UI thread
		/// while this loop keeps its own pace.
		/// </summary>
		private void UpdateThreadStart()
		{
			while (true)
			{
				Logger.Log("Invoking Update");

				Deployment.Current.Dispatcher.BeginInvoke(() =>
				{
					Logger.Log("UI: Update++");
					this.CalculateCountdown();
					this.CalculateCurrentDebt();
					Logger.Log("UI: Update--");
				});

				// A 500 ms period keeps the seconds field updating at least once per second.
				Thread.Sleep(500);
			}
		}

		private void CalculateCountdown()
		{
			var toEndOfTerm = inaugurationDay.Subtract(DateTime.UtcNow);

			// Once the target instant has passed, the span is negative and a fixed text replaces
			// the countdown.
			if (toEndOfTerm.TotalSeconds > 0)
			{
				// Days are unpadded and the rest padded to two digits, e.g. 3 days 4 h 5 min 6 s
				// gives "3 Days 04:05:06".
				this.TimeTilEndOfTerm = string.Format(
					"{0} Days {1}:{2}:{3}",
					toEndOfTerm.Days.ToString(),
					toEndOfTerm.Hours.ToString("00"),
					toEndOfTerm.Minutes.ToString("00"),
					toEndOfTerm.Seconds.ToString("00")
				);
			}
			else
			{
				this.TimeTilEndOfTerm = "Out of office (?)";
			}
		}

		private void CalculateCurrentDebt()
		{
			// DateTime.MinValue is the default for an unset date, so both checks together mean a
			// debt base has been supplied.
			if (baseDebt > 0 && NationalDebtLastDate != DateTime.MinValue)
			{
				var diff = DateTime.Now.Subtract(NationalDebtLastDate);

				// Example: a base of 1,000,000,000,000 and 60 seconds elapsed give
				// 1,000,002,358,898.80.
				var newDebt = baseDebt + (diff.TotalSeconds * debtPerSecond);

				// The zeros force at least nine integer digits. Group and decimal separators come
				// from the current culture because no provider is passed.
				this.NationalDebt = newDebt.ToString("$###,###,000,000,000.00");

				var debtDeltaSign = String.Empty;
				// Delta is measured against the debt at the start of the term; only a positive
				// delta gets an explicit "+ " prefix.
				var debtDelta = newDebt - DataAcquisition.InitalValues.Debt;
				// With only '#' placeholders, a zero delta renders as "$.00"; a negative one gets
				// the number's own leading minus sign.
				var debtDeltaValue = debtDelta.ToString("$###,###,###,###,###,###.00");
				if (debtDelta > 0)
				{ 
					debtDeltaSign = "+ ";
				}

				this.NationalDebtDelta = debtDeltaSign + debtDeltaValue;
			}
		}

		/// <summary>
		/// Requires dataAcquisition, which exists only outside the design tool; otherwise this
		/// throws NullReferenceException.
		/// </summary>
		internal void Refresh()
		{
			this.dataAcquisition.Refresh();
			this.IsUpdating = true;
		}

		internal void SaveCurrentValues()
		{

			// The array order here fixes the indexes LoadLastValues reads: positions 2 and 3 must
			// stay a DateTime and a double.
			try
			{
				//insert into isolated storage
				IsolatedStorageSettings.ApplicationSettings["AppSettings_LastUsedValues"] = new object[]{
					this.ApprovalRating,
					this.GasPrices,
					this.nationalDebtLastDate,
					this.baseDebt,
					this.UnemploymentRate,
					this.golfRounds
				};

				IsolatedStorageSettings.ApplicationSettings["AppSettings_LastUpdated"] = this.dataAcquisition.LastUpdate;

				// Without Save, the settings would change only in memory.
				IsolatedStorageSettings.ApplicationSettings.Save();
			}
			catch (Exception ex)
			{
				//log
				ExceptionLogger.Log(ex);
			}
		}

		internal void LoadLastValues()
		{
			try
			{
				DateTime lastUpdate;

				object[] lastUsedValues;

				// Restoring happens only when both keys exist. A bad cast or a short array throws,
				// and the error is logged; fields set before the failure keep their values.
				if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("AppSettings_LastUpdated", out lastUpdate)
					&& IsolatedStorageSettings.ApplicationSettings.TryGetValue("AppSettings_LastUsedValues", out lastUsedValues))
				{
					this.ApprovalRating = lastUsedValues[0].ToString();
					this.GasPrices = lastUsedValues[1].ToString();
					// These assign fields directly, so no PropertyChanged is raised; the next loop
					// tick redraws the debt from them.
					this.nationalDebtLastDate = (DateTime)lastUsedValues[2];
					this.baseDebt = (double)lastUsedValues[3];
					this.UnemploymentRate = lastUsedValues[4].ToString();
					this.GolfRounds = lastUsedValues[5].ToString();
				}
			}
			catch (Exception ex)
			{
				//log
				ExceptionLogger.Log(ex);
			}
		}

		#region INotifyPropertyChanged Implementation

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnNotifyPropertyChanged(string propertyName)
		{
			// With no subscribers, nothing is raised.
			if (PropertyChanged != null)
			{
				PropertyChanged(this,
					new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
