/*
 * Test helper that drives WinForms forms by reflection and answers their message boxes
 * automatically. A 50 ms timer scans the open forms for any whose type is named MessageBoxForm,
 * stores its msgbox_text field in Messages and closes it, so code that shows a box never blocks
 * the test. Static helpers read private fields, invoke private methods and click buttons by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace HISClinic.Tests
{
	/// <summary>Drives a form through its controls and answers the message boxes it shows.</summary>
	internal sealed class Ui : IDisposable
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		public readonly List<string> Messages = new List<string>();
		/// <summary>
		/// This is a WinForms timer, so Tick runs on the UI thread and only while a message loop is
		/// pumping, for example during a modal dialog.
		/// </summary>
		readonly Timer _timer = new Timer { Interval = 50 };

		public Ui()
		{
			_timer.Tick += (s, e) =>
			{
				// ToList takes a snapshot because closing a form changes Application.OpenForms
				// while the loop is running.
				foreach (Form f in Application.OpenForms.OfType<Form>().ToList())
					if (f.GetType().Name == "MessageBoxForm")
					{
						Messages.Add((string)f.GetType().GetField("msgbox_text", Any).GetValue(f));
						f.Close();
					}
			};
			_timer.Start();
		}

		public static T Get<T>(object owner, string field) => (T)owner.GetType().GetField(field, Any).GetValue(owner);

		public static object Call(object owner, string method, params object[] args) => owner.GetType().GetMethod(method, Any).Invoke(owner, args);

		public static void Click(object owner, string button) => Get<Button>(owner, button).PerformClick();

		/// <summary>Types a card number into a PatientInfo strip and presses Enter.</summary>
		public static void EnterCard(object form, string card)
		{
			var strip = Get<Controls.PatientInfo>(form, "patientInfo");
			Get<TextBox>(strip, "txtCardNumber").Text = card;
			// Invokes the key handler directly with the strip as sender and '\r' as Enter, instead
			// of sending a real keystroke.
			Call(strip, "txtCardNumber_KeyPress", strip, new KeyPressEventArgs('\r'));
		}

		public void Dispose() { _timer.Dispose(); }
	}
}
