using TMPro;
using UnityEngine;
using UnityEngine.Analytics;

namespace Game.UI.Tutorial
{
	/// <summary>
	/// The tutorial of the loaded scene (the instance), reached through the statics. Its messages are
	/// read in order and a message stays current until it is advanced; once the last one is passed,
	/// the tutorial of tutorialScene is stored as completed, so every tutorial naming that scene (in
	/// the menu too) has no current message from then on.
	/// </summary>
	public abstract class Tutorial : MonoBehaviour
	{
		public const string completedKeyPrefix = "TutorialCompleted_";

		protected static Tutorial _instance;

		/// <summary>The scene the tutorial is played in.</summary>
		public string tutorialScene;

		public static string instanceTutorialScene
		{
			get { return _instance != null ? _instance.tutorialScene : null; }
		}

		/// <summary>Null when no tutorial is loaded or it has been completed.</summary>
		public static TutorialMessage currentInstanceMessage
		{
			get { return _instance != null ? _instance.currentMessage : null; }
		}

		public static void AdvanceInstanceMessage()
		{
			if (_instance != null)
			{
				_instance.AdvanceMessage();
			}
		}

		public abstract TutorialMessage currentMessage { get; }

		public abstract void AdvanceMessage();
	}

	/// <summary>
	/// A tutorial made of message groups: the current message is shown while its group's conditions
	/// hold, with the background dimmed if the message asks for it.
	/// </summary>
	public abstract class Tutorial<T> : Tutorial where T : TutorialMessageGroup
	{
		public T[] messageGroups;
		public GameObject messageBox;
		public TextMeshProUGUI messageText;
		public GameObject dimBackground;

		protected int _groupIndex;
		protected int _messageIndex;
		protected TutorialMessage _shownMessage;

		public override TutorialMessage currentMessage
		{
			get
			{
				if (_groupIndex >= messageGroups.Length)
				{
					return null;
				}

				return messageGroups[_groupIndex].messages[_messageIndex];
			}
		}

		protected virtual void Awake()
		{
			_instance = this;

			if (PlayerPrefs.GetInt(completedKeyPrefix + tutorialScene, 0) == 1)
			{
				_groupIndex = messageGroups.Length;
			}
			SkipFinishedGroups();

			messageBox.SetActive(false);
			dimBackground.SetActive(false);
		}

		protected virtual void OnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
			}
		}

		protected virtual void Update()
		{
			TutorialMessage message = currentMessage;
			if (message != null && messageGroups[_groupIndex].conditionsMet == false)
			{
				message = null;
			}

			if (message == _shownMessage)
			{
				return;
			}

			_shownMessage = message;
			messageBox.SetActive(message != null);
			dimBackground.SetActive(message != null && message.dimBackground);

			if (message != null)
			{
				messageText.text = message.localizedMessage;

				if (string.IsNullOrEmpty(message.analyticsEvent) == false)
				{
					Analytics.CustomEvent(message.analyticsEvent);
				}
			}
		}

		public override void AdvanceMessage()
		{
			if (_groupIndex >= messageGroups.Length)
			{
				return;
			}

			_messageIndex++;
			SkipFinishedGroups();

			if (_groupIndex >= messageGroups.Length)
			{
				PlayerPrefs.SetInt(completedKeyPrefix + tutorialScene, 1);
			}
		}

		/// <summary>Moves past groups whose messages have all been read (or that have none).</summary>
		protected void SkipFinishedGroups()
		{
			while (_groupIndex < messageGroups.Length && _messageIndex >= messageGroups[_groupIndex].messages.Length)
			{
				_groupIndex++;
				_messageIndex = 0;
			}
		}
	}
}
