/*
 * Shows the most recent log lines in an on-screen list of UI Text rows. Awake registers the
 * component as the static Instance and clones a template row into a fixed pool of rows. Static Log
 * calls append to a shared history capped at 200 lines. They refresh the rows only while the
 * Content panel is visible, and Show or OnToggleConsole refresh them when the panel opens. The
 * class also carries an accelerometer-based shake counter with tunable thresholds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Core
{
	public class DALVEROConsole : MonoBehaviour
	{
		public static DALVEROConsole Instance;

		public int shakeDir;
		public int shakeCount;

		private int countPos;
		private int countNeg;
		private int lastPeak;
		private int firstPeak;
		private bool counting;
		private float timer;

		private Vector3 avrgAcc = Vector3.zero;
		/// <summary>
		/// Size of the row pool, and so the largest number of lines visible at once.
		/// </summary>
		private int numItems = 40;

		public float avrgTime = 0.5f;
		public float peakLevel = 0.6f;
		public float endCountTime = 0.6f;

		private static bool consoleActive = true;

		public void Awake()
		{		
			Instance = this;

			// The template row and the scroll content must exist at these child paths. The
			// template is hidden after cloning so that only the copies show.
			Transform baseItem = GameObjectUtils.FindChildComponent<Transform>(transform, "Content/Item");
			RectTransform contentTransform = GameObjectUtils.FindChildComponent<RectTransform>(transform, "Content/ScrollList/Content");

			textItems.Clear();
			// create textItems
			for (int i = 0; i < numItems; i++)
			{
				Transform itemTransform = (Transform)GameObject.Instantiate(baseItem);
				Text item = itemTransform.GetComponent<Text>();
				item.text = i.ToString();
				(itemTransform).transform.SetParent(contentTransform, false);
				textItems.Add(itemTransform.GetComponent<Text>());
			}
			baseItem.gameObject.SetActive(false);
		}

		public class Item
		{
			public string Text = null;
			public Item (string text)
			{
				Text = text;
			}
		}

		/// <summary>
		/// Shared history for all calls. Log discards text while there is no Instance or while
		/// consoleActive is false.
		/// </summary>
		private static List<Item> items = new List<Item>();
		private static List<Text> textItems = new List<Text>();

		public static void Log (string text)
		{
			if (Instance == null || consoleActive == false)
				return;
			Item item = new Item(text);
			items.Add(item);
			// Drops the oldest entry so the history never exceeds 200 lines.
			if(items.Count > 200){
				items.RemoveAt(0);
			}
			Instance.UpdateConsoleItems();
		}
		void UpdateConsoleItems ()
		{
			// Skips redrawing while the panel is hidden. Show and OnToggleConsole redraw when it
			// opens.
			if(transform.Find("Content").gameObject.activeSelf == false)
				return;
			foreach(Text consolText in textItems){
				consolText.text = string.Empty;
			}
		
			int count = 0;
			// Rows are filled newest first. Example: after 250 Log calls the history holds the
			// last 200, row 0 shows the newest and row 39 shows the 40th newest.
			for (int i = items.Count - 1; i >= 0; --i)
			{
				textItems[count].text = items[i].Text;
				count++;
	
				if(count == numItems)
					break;
			}	
		}
		bool ShakeDetector ()
		{
			Vector3 accel = Input.acceleration;

			//first do a slight low pass filter, this stops an instant shake motion from occurring.
			avrgAcc = Vector3.Lerp(avrgAcc, accel, avrgTime * Time.deltaTime);
			accel -= avrgAcc;

			int curPeak = 0;

			//clamp the levels so they are either -1,0 or 1
			if (accel.y > peakLevel)
				curPeak = 1;
			if (accel.y < -peakLevel)
				curPeak = -1;

			//if no change in peak no change required
			if (curPeak == lastPeak)
				return false;

			lastPeak = curPeak;

			//set amount to be either 0,1 or -1
			//This is a bit like a tristate register in electronics
	
			if (curPeak != 0)
			{
				timer = 0.0f;
				if (curPeak > 0)
					countPos++;
				else
					countNeg++;

				//if not already counting
				if (!counting)
				{
					counting = true;
					firstPeak = curPeak;
				}
			}
			else if (counting)
			{
				timer += Time.deltaTime;
	
				if (timer > endCountTime)
				{
					counting = false;

					// When a shake ends, shakeDir holds the sign of its first peak and shakeCount
					// holds the larger of the positive and negative peak counts. Both counters
					// then reset for the next shake.
					shakeDir = firstPeak;
					if (countPos > countNeg)
					{
						shakeCount = countPos;
					}
					else
					{
						shakeCount = countNeg;
					}
		
					countPos = 0;
					countNeg = 0;
					return true;
				}
			}
			return false;
		}

		void Update ()
		{
		
		}

		public static void Show (bool show)
		{
			if (Instance == null)
				return;
			Instance.transform.Find("Content").gameObject.SetActive(show);
			if (show)
				Instance.UpdateConsoleItems();
		}

		public void OnToggleConsole ()
		{
			GameObject content = transform.Find("Content").gameObject;
			content.SetActive (!content.activeSelf);
			if (content.activeSelf)
				Instance.UpdateConsoleItems();
		}
	}
}
