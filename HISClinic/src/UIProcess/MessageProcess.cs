/*
 * Shows a message box with a fixed Chinese caption and matching icon for information, error and
 * warning, each with an OK button only. The question box offers Yes/No and returns the chosen
 * DialogResult.
 */
using System.Windows.Forms;

namespace HISClinic.UIProcess
{
	public class MessageProcess
	{
		static MessageProcess()
		{

		}
		public static void ShowInformation(string message)
		{
			MessageBox.Show(message,"提示",MessageBoxButtons.OK,MessageBoxIcon.Information);
		}
		public static void ShowError(string message)
		{
			MessageBox.Show(message,"错误",MessageBoxButtons.OK,MessageBoxIcon.Error);
		}
		public static void ShowWarning(string message)
		{
			MessageBox.Show(message,"警告",MessageBoxButtons.OK,MessageBoxIcon.Warning);
		}
		public static DialogResult ShowQuestion(string message)
		{
			return MessageBox.Show(message,"请选择",MessageBoxButtons.YesNo,MessageBoxIcon.Question);		
		}
	}
}
