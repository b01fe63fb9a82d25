using UnityEngine;

namespace Game.UI
{
	/// <summary>
	/// Makes a display name for a new player: a random adjective and noun from the word lists, then a
	/// random number below maxNumber, e.g. "SwiftBadger417".
	/// </summary>
	[CreateAssetMenu(fileName = "NameGenerator", menuName = "UI/Name Generator")]
	public class NameGenerator : SingletonScriptableObject<NameGenerator>
	{
		public string[] adjectives;
		public string[] nouns;
		public int maxNumber = 1000;

		public string GenerateName()
		{
			string adjective = adjectives.Length > 0 ? adjectives[Random.Range(0, adjectives.Length)] : "";
			string noun = nouns.Length > 0 ? nouns[Random.Range(0, nouns.Length)] : "Player";

			return adjective + noun + Random.Range(0, maxNumber);
		}

		protected override void OnLoaded()
		{
		}
	}
}
