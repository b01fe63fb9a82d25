/*
 * Runs and stops coroutines on the singleton instance, so code without its own MonoBehaviour can
 * use them. The override reports false for dontDestroyOnLoad. Stopping by IEnumerator needs the
 * same enumerator object that was started.
 */
using System.Collections;
using UnityEngine;
using Utilities.Singletons;

public class CoroutineHelper : SingletonMonoBehaviour<CoroutineHelper> {
	public override bool dontDestroyOnLoad {get {return false;}}

	public static Coroutine StartCoroutineOnInstance(IEnumerator routine) {
		return instance.StartCoroutine(routine);
	}
	public static void EndCoroutineOnInstance(IEnumerator routine) {
		instance.StopCoroutine(routine);
	}
	public static void EndCoroutineOnInstance(Coroutine routine) {
		instance.StopCoroutine(routine);
	}
}
