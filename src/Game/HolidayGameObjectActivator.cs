/*
 * At start, picks one of two sets of scene objects from the local date. From December 1 through
 * December 25 the holiday set is active and the default set inactive; on every other day it is the
 * reverse.
 */
using System;
using UnityEngine;

namespace Game
{
	public class HolidayGameObjectActivator : MonoBehaviour
	{
		protected void Start ()
		{
			var now = DateTime.Now;
			var isChristmas = now.Month == 12 && now.Day <= 25;
			for (int i = 0; i < defaultGameObjects.Length; i++)
				defaultGameObjects [i].SetActive (!isChristmas);
			for (int i = 0; i < xmaxGameObjects.Length; i++)
				xmaxGameObjects [i].SetActive (isChristmas);
		}
		public GameObject[] defaultGameObjects;
		public GameObject[] xmaxGameObjects;
	}
}
