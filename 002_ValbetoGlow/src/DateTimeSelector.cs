/*
 * Combines a text box, a "..." button and a calendar into one date-and-time input whose state
 * lives in view state: the value, a blank flag that starts true, and whether the calendar is open.
 * Typed text raises DateTimeChanged only when the value really changes, while a calendar pick
 * always raises it. OnPreRender rewrites the box from the stored value, so text that did not parse
 * is replaced on the next render. The children are created in OnInit so that their posted data and
 * events reach the handlers here.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Valbeto.Glow
{
	/// <summary>
	/// A text box showing a date and time in DateTimeFormat, optionally with a button beside it
	/// that shows a calendar to pick the day from.
	/// </summary>
	public class DateTimeSelector : Control, INamingContainer
	{
		private static readonly object EventDateTimeChanged = new object();

		private TextBox _textBox;
		private Button _calendarButton;
		private Calendar _calendar;

		public string DateTimeFormat
		{
			// The default "g" is the culture's short date and short time pattern; the same format
			// both parses typed text and formats the display.
			get { return WebControlUtils.GetStringFromViewState(ViewState, "DateTimeFormat", "g"); }
			set { ViewState["DateTimeFormat"] = value; }
		}

		/// <summary>
		/// Gets or sets the value; setting it makes the selector not blank.
		/// </summary>
		public DateTime DateTime
		{
			// Returns DateTime.MinValue until a value is set, and keeps the last value after the
			// selector goes blank, so check IsDateTimeBlank first.
			get { return ViewState["DateTime"] == null ? DateTime.MinValue : (DateTime)ViewState["DateTime"]; }
			set
			{
				ViewState["DateTime"] = value;
				IsDateTimeBlank = false;
			}
		}

		public bool IsDateTimeBlank
		{
			get { return WebControlUtils.GetBoolFromViewState(ViewState, "IsDateTimeBlank", true); }
			set { ViewState["IsDateTimeBlank"] = value; }
		}

		public bool AllowBlankValues
		{
			get { return WebControlUtils.GetBoolFromViewState(ViewState, "AllowBlankValues", false); }
			set { ViewState["AllowBlankValues"] = value; }
		}

		public bool ShowCalendarPopup
		{
			get { return WebControlUtils.GetBoolFromViewState(ViewState, "ShowCalendarPopup", false); }
			set { ViewState["ShowCalendarPopup"] = value; }
		}

		public bool AutoPostBack
		{
			// Kept by the text box itself, not in this control's view state; EnsureChildControls
			// lets it be set before the text box would otherwise exist.
			get
			{
				EnsureChildControls();
				return _textBox.AutoPostBack;
			}
			set
			{
				EnsureChildControls();
				_textBox.AutoPostBack = value;
			}
		}

		internal bool IsCalendarShown
		{
			get { return WebControlUtils.GetBoolFromViewState(ViewState, "IsCalendarShown", false); }
			set { ViewState["IsCalendarShown"] = value; }
		}

		public event EventHandler DateTimeChanged
		{
			add { Events.AddHandler(EventDateTimeChanged, value); }
			remove { Events.RemoveHandler(EventDateTimeChanged, value); }
		}

		protected virtual void OnDateTimeChanged(EventArgs e)
		{
			EventHandler handler = Events[EventDateTimeChanged] as EventHandler;
			if (handler != null)
				handler(this, e);
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			_textBox = new TextBox();
			_textBox.ID = "Text";
			_textBox.TextChanged += new EventHandler(TextBox_TextChanged);
			Controls.Add(_textBox);

			_calendarButton = new Button();
			_calendarButton.ID = "ShowCalendar";
			_calendarButton.Text = "...";
			// The button skips page validation and renders as a plain button that posts back only
			// to toggle the calendar.
			_calendarButton.CausesValidation = false;
			_calendarButton.UseSubmitBehavior = false;
			_calendarButton.Click += new EventHandler(CalendarButton_Click);
			Controls.Add(_calendarButton);

			_calendar = new Calendar();
			_calendar.ID = "Calendar";
			_calendar.SelectionChanged += new EventHandler(Calendar_SelectionChanged);
			Controls.Add(_calendar);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			EnsureChildControls();
		}

		/// <summary>
		/// Takes posted text that parses in DateTimeFormat, or an empty box when blanks are
		/// allowed; other text is not taken and the box shows the value again.
		/// </summary>
		private void TextBox_TextChanged(object sender, EventArgs e)
		{
			string text = _textBox.Text.Trim();
			DateTime value;
			// Empty text is taken only when AllowBlankValues is set; otherwise it is ignored and
			// OnPreRender writes the value back.
			if (text.Length == 0)
			{
				if (AllowBlankValues && !IsDateTimeBlank)
				{
					IsDateTimeBlank = true;
					OnDateTimeChanged(EventArgs.Empty);
				}
			}
			else if (DateTime.TryParseExact(text, DateTimeFormat, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out value))
			{
				// After a blank, a parsed value always counts as a change, even if it equals the
				// stale DateTime.
				if (IsDateTimeBlank || value != DateTime)
				{
					DateTime = value;
					OnDateTimeChanged(EventArgs.Empty);
				}
			}
		}

		private void CalendarButton_Click(object sender, EventArgs e)
		{
			IsCalendarShown = !IsCalendarShown;
			// When the calendar opens on a blank selector, it keeps whatever selection it showed
			// before.
			if (IsCalendarShown && !IsDateTimeBlank)
			{
				_calendar.SelectedDate = DateTime.Date;
				_calendar.VisibleDate = DateTime.Date;
			}
		}

		/// <summary>
		/// The day picked replaces the date; the time of day is kept.
		/// </summary>
		private void Calendar_SelectionChanged(object sender, EventArgs e)
		{
			// Example: a stored value at 14:30 and a picked day give that day at 14:30; a blank
			// selector gives midnight.
			TimeSpan timeOfDay = IsDateTimeBlank ? TimeSpan.Zero : DateTime.TimeOfDay;
			DateTime = _calendar.SelectedDate.Date + timeOfDay;
			IsCalendarShown = false;
			OnDateTimeChanged(EventArgs.Empty);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			_textBox.Text = IsDateTimeBlank ? string.Empty : DateTime.ToString(DateTimeFormat);
			_calendarButton.Visible = ShowCalendarPopup;
			// IsCalendarShown can stay true while ShowCalendarPopup is off; the calendar then
			// stays hidden.
			_calendar.Visible = ShowCalendarPopup && IsCalendarShown;
		}
	}
}
