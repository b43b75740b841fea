/*
 * Shows a life count as a row of three-step hearts, filling whole hearts from the last widget
 * backwards. Initialize lays the count out without animation, adding or dropping the last widget
 * as the extra-energy slot. Setting Fill animates only the difference, one step at a time, spread
 * across the hearts.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using App;

namespace Game.UI
{
	public class HeartWidgetsBar : MonoBehaviour
	{
		public List<HeartWidget> heartWidgets;
		private List<HeartWidget> initialHeartWidgets;
		public HeartWidget extraHeartWidget;
		public GameObject extraHeartSeparator;

		public Button heartBarButton;
		public Button extraHeartButton;

		private int fill;
		public int Fill
		{
			get
			{
				return fill;
			}
			set
			{
				// The difference is spread one step at a time, each step 0.1 s after the last,
				// with another 0.1 s added per heart. Increases start at the last widget and
				// decreases at the first, skipping hearts that can't change. Example with two
				// hearts, going from 4 to 6: the last heart is full, so the first heart gains two
				// steps at 0.1 s and 0.2 s.
				if (this.fill == value)
				{
					return;
				}
				else
				{
					int deltaFill = value - this.fill;
					
					this.fill = value;
					
					bool increase = deltaFill > 0;
					deltaFill = Mathf.Abs(deltaFill);
					
					float delay = 0.0f;
					
					for (int i = 0; i < heartWidgets.Count; ++i)
					{
						int heartIdx = increase ? heartWidgets.Count - i - 1 : i;
						
						HeartWidget heart = heartWidgets[heartIdx];
						
						while(deltaFill > 0)
						{
							if (heart.CanChangeFill(increase))
							{
								heart.ChangeFill(increase, delay);
								
								delay += 0.1f;
								deltaFill--;
							}
							else
								break;
						}
						
						delay += 0.1f;
					}
				}
			}
		}

		public void Initialize(int fill)
		{
			// The first call saves the full widget list, and later calls restore it, so the extra
			// widget can be removed again on each call.
			if (null == this.initialHeartWidgets)
			{
				initialHeartWidgets = new List<HeartWidget>(heartWidgets);
			}
			else
			{
				heartWidgets = new List<HeartWidget>(initialHeartWidgets);
			}

			int extraHeartIdx = heartWidgets.Count - 1;
			bool useExtraHeartWidget =  StaticGameData.CurrentProgressData.ExtraEnergySlots > 0;
			if (useExtraHeartWidget)
			{
				heartWidgets[extraHeartIdx].gameObject.SetActive(true);
			}
			else
			{
				heartWidgets[extraHeartIdx].gameObject.SetActive(false);
				heartWidgets.RemoveAt(extraHeartIdx);
			}

			int wCount = this.heartWidgets.Count;

			// Get amount of 3-Hearts
			int hFill = fill / 3;

			// Remaining steps of the partially filled heart
			int hNonFull = fill % 3;

			int heartIdx = wCount;

			// Example: 7 lives on 3 widgets gives hFill 2 and hNonFull 1. Widgets 2 and 1 become
			// full, heartIdx ends at 1, and widget 0 gets 1 step.
			for(int i = 0; i < wCount; i++)
			{
				this.heartWidgets[i].Initialize(0);
			}

			// Fill complete hearts starting from the last widget
			for (int i = 0; i < hFill; i++)
			{
				heartIdx = (wCount - i - 1);
				heartIdx = Mathf.Clamp(heartIdx, 0, wCount - 1);

				heartWidgets[heartIdx].Initialize(3);
			}

			// Set state of last unfilled heart, if any
			if (hFill < wCount)
			{
				if (heartIdx >= 0)
				{
					heartIdx = Mathf.Max(heartIdx - 1, 0);

					heartWidgets[heartIdx].Initialize(hNonFull);

					// Clear all remaining hearts
					if (heartIdx > 0)
					{
						for (int i = heartIdx - 1; i >= 0; i--)
						{
							heartWidgets[i].Initialize(0);
						}
					}
				}
				
			}

			this.fill = fill;
		}

		void Update()
		{}
	}
}
