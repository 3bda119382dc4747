// Stand-in for the Helpshift support-desk plug-in (Helpshift.HelpshiftSdk): keeps the player's name and
// e-mail, logs the FAQs or the conversation it would show, and counts no notifications.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		private string name;
		private string email;

		public void setNameAndEmail(string userName, string userEmail)
		{
			name = userName;
			email = userEmail;
		}

		/// <summary>
		/// Only logs the config; the Helpshift SDK opens its FAQ screen instead.
		/// </summary>
		public void showFAQs(Dictionary<string, object> config)
		{
			Debug.Log("Helpshift would show the FAQs " + Describe(config));
		}

		public void showConversation(Dictionary<string, object> config)
		{
			Debug.Log("Helpshift would show a conversation with " + name + " <" + email + "> " + Describe(config));
		}

		/// <summary>
		/// Always 0, ignoring isAsync; the SDK counts unread notifications.
		/// </summary>
		public int getNotificationCount(bool isAsync)
		{
			return 0;
		}

		private static string Describe(Dictionary<string, object> config)
		{
			if (config == null)
				return "{}";
			return "{" + string.Join(", ", config.Select(pair => pair.Key + "=" + Describe(pair.Value))) + "}";
		}

		private static string Describe(object value)
		{
			var map = value as Dictionary<string, object>;
			if (map != null)
				return Describe(map);
			var list = value as System.Collections.IEnumerable;
			if (list != null && !(value is string))
				return "[" + string.Join(", ", list.Cast<object>()) + "]";
			return value == null ? "null" : value.ToString();
		}
	}
}
