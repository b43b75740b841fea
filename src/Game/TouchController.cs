/*
 * Turns mouse or touch-screen input into game gestures: a press that may become a drag or a click,
 * and a two-finger pinch zoom. Each Update refreshes the touches dictionary from the mouse (as
 * finger -1) or from Input touches. It then runs a state machine over the not-ended touches,
 * reporting through the public callbacks. Finally it drops ended touches and raises the busy
 * callback when the state enters or leaves NoTouch. A transition that sets redoEvaluation re-runs
 * the switch in the same frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace Game
{
	public class TouchController : MatchLogicComponent
	{
		public delegate bool InitialTouchCallback(Vector3 mousePosition);
		public delegate void DragCallback(Vector3 mousePosition, Vector3 oldPosition);
		public delegate void DragReleaseCallback(Vector3 mousePosition);
		public delegate void OnPinchZoomCallback(Vector3 touch0Position, Vector3 touch0oldPosition, Vector3 touch1Position, Vector3 touch1oldPosition);
		public delegate void OnBusyFlagCallback(bool enabled);
		public delegate void OnClickCallback(Vector3 mousePosition);
		public delegate void OnTouchRegistered(bool canvasTouch);
		
		public InitialTouchCallback trySingleTouchCallback;
		public DragCallback onDragCallback;
		public DragReleaseCallback onDragReleaseCallback;
		public OnPinchZoomCallback onPinchZoomCallback;
		public OnBusyFlagCallback onBusyFlagCallback;
		public OnClickCallback onClickCallback;
		public OnTouchRegistered onTouchRegisteredCallback;

		public enum State
		{
			NoTouch = 0,
			WaitingForDragOrSecondTouch = 1,
			SingleTouchDrag = 2,
			WaitingForSecondTouchOrRelease = 3,
			PinchZoom = 4,
			WaitingForRelease = 5
		}

		public class TouchInfo
		{
			public int fingerId;
			public Vector3 position;
			public Vector3 oldPosition;
			public TouchPhase phase;

			public TouchInfo(int fingerId, Vector3 position, TouchPhase phase)
			{
				this.fingerId = fingerId;
				this.position = position;
				this.phase = phase;
			}

			public bool IsEnded
			{
				get
				{
					return phase == TouchPhase.Ended || phase == TouchPhase.Canceled;
				}
			}
		}

		public State currentState = State.NoTouch;

		public bool isBusy;
		public bool disableGameInput;
		public bool allowDragToPinchTransition = false;
		/// <summary>
		/// Ended or canceled entries stay for the rest of the Update that saw them end, so states
		/// can react to the release; CleanUpTouches then drops them.
		/// </summary>
		private Dictionary<int, TouchInfo> touches = new Dictionary<int, TouchInfo>();
		private int fingerId0 = -1;
		private int fingerId1 = -1;
		/// <summary>
		/// Start of the single touch; the drag threshold is measured from here.
		/// </summary>
		private Vector3 potentialDragPosition = Vector3.zero;
		public float dragThreshold = 5f;
		public float touchThreshold = 1.5f;
		
		/// <summary>
		/// Used for the release callback when the dragging finger is no longer in touches.
		/// </summary>
		private Vector3 lastDragPosition = Vector3.zero;

		public TouchController(MatchLogic matchLogic) : base (matchLogic)
		{
			// Stops Unity from also reporting touches as mouse input.
			Input.simulateMouseWithTouches = false;
		}

		public override void Update()
		{
			if (UIManager.Instance.DesktopPlatform || Application.isEditor)
			{
				UpdateTouchesFromMouse();
			}
			else
			{
				UpdateTouchesFromTouchScreen();
			}

			// Drops any gesture without release callbacks and skips CleanUpTouches and the busy
			// update for this frame.
			if (disableGameInput)
			{
				currentState = State.NoTouch;
				return;
			}
			
			List<TouchInfo> activeTouches = new List<TouchInfo>();
			// Built once per Update; states re-run through redoEvaluation see the same list.
			activeTouches = touches.Values.Where(t => !t.IsEnded).ToList();
			
			//If we don't have any touches, we should check if we have a change from drag from single touch to pinch to zoom
			//We apply the same logic here as in the drag & zoom approach
			bool redoEvaluation;
			do
			{
				redoEvaluation = false;
				switch (currentState)
				{
					case State.NoTouch:
						// A single touch over UI is ignored and the state stays NoTouch. If
						// trySingleTouchCallback returns true, the touch may drag; otherwise it
						// only waits for a second finger.
						if (activeTouches.Count == 1)
						{
							var t = activeTouches[0];
							if (!t.IsEnded && !EventSystem.current.IsPointerOverGameObject(t.fingerId))
							{
								fingerId0 = t.fingerId;
								potentialDragPosition = t.position;

								if (trySingleTouchCallback != null && trySingleTouchCallback.Invoke(potentialDragPosition))
								{
									currentState = State.WaitingForDragOrSecondTouch;
								}
								else
								{
									currentState = State.WaitingForSecondTouchOrRelease;
								}
							}
						}
						// Two fingers start a pinch unless either is over UI; then, as with three
						// or more fingers, input waits until every finger lifts.
						if (activeTouches.Count == 2 && !activeTouches[0].IsEnded && !activeTouches[1].IsEnded)
						{
							if(EventSystem.current.IsPointerOverGameObject(activeTouches[0].fingerId) ||
							   EventSystem.current.IsPointerOverGameObject(activeTouches[1].fingerId))
							{
								currentState = State.WaitingForRelease;
							} else {
								currentState = State.PinchZoom;
								fingerId0 = activeTouches[0].fingerId;
								fingerId1 = activeTouches[1].fingerId;
							}
						}
						
						if (activeTouches.Count > 2)
						{
							currentState = State.WaitingForRelease;
						}
						break;

					case State.WaitingForDragOrSecondTouch:
						TouchInfo touch;
						if (touches.TryGetValue(fingerId0, out touch))
						{
                            if (!touch.IsEnded)
                            {
                                // E.g. start (100,100), now (103,104): distance 5 meets the
                                // default threshold and the drag begins, reporting the start as
                                // the old position.
                                float dist = (touch.position - potentialDragPosition).magnitude;
                                if (dist >= dragThreshold)
                                {
                                    currentState = State.SingleTouchDrag;
                                    lastDragPosition = touch.position;
                                    if (onDragCallback != null)
                                    {
                                        onDragCallback(touch.position, potentialDragPosition);
                                    }
                                }
                            }
                            else
							{
								// A press released before the threshold fires the release callback
								// and then the click callback.
								currentState = State.WaitingForRelease;
								redoEvaluation = true;

								if (onDragReleaseCallback != null)
								{
									onDragReleaseCallback(touch.position);
								}
								// May be called multiple times
								if (onClickCallback != null)
								{
									onClickCallback(touch.position);
								}
							}
						}
						else
						{
							currentState = State.WaitingForRelease;
							redoEvaluation = true;

							if (onDragReleaseCallback != null)
							{
								onDragReleaseCallback(lastDragPosition);
							}
							if (onClickCallback != null)
							{
								onClickCallback(touch.position);
							}
						}
						break;

					case State.SingleTouchDrag:
						TouchInfo touch2;
						if (touches.TryGetValue(fingerId0, out touch2))
						{
							if (!touch2.IsEnded)
							{
								//Experiment - change to pinch & zoom if there are 2 fingers on the screen
								//We don't need to wait until the 2nd finger is dragged, we just change the mode
								if (allowDragToPinchTransition && activeTouches.Count == 2)
								{
									if (onDragReleaseCallback != null)
									{
										onDragReleaseCallback(touch2.position);
									}
									currentState = State.WaitingForSecondTouchOrRelease;
									redoEvaluation = true;
								}
								else
								{
									lastDragPosition = touch2.position;
									if (onDragCallback != null)
									{
										// Deltas here are per frame: the current position against
										// the previous frame's.
										onDragCallback(touch2.position, touch2.oldPosition);
									}
								}
							}
							else
							{
								lastDragPosition = touch2.position;
								currentState = State.WaitingForRelease;
								redoEvaluation = true;

								if (onDragReleaseCallback != null)
								{
									onDragReleaseCallback(touch2.position);
								}
							}
						}
						else
						{
							currentState = State.WaitingForRelease;
							redoEvaluation = true;

							if (onDragReleaseCallback != null)
							{
								onDragReleaseCallback(lastDragPosition);
							}
						}
						break;

					case State.WaitingForSecondTouchOrRelease:
						// With no fingers it returns to NoTouch; one finger stays here without
						// dragging.
						if (activeTouches.Count == 0)
						{
                            currentState = State.NoTouch;
                            redoEvaluation = true;
						}
						else if (activeTouches.Count == 2)
						{
							// The first two values in Dictionary order, which Dictionary does not
							// define.
							fingerId0 = activeTouches[0].fingerId;
							fingerId1 = activeTouches[1].fingerId;
							currentState = State.PinchZoom;
						}

						break;

					case State.PinchZoom:
						TouchInfo touch0;
	                        TouchInfo touch1;
	                        bool touch0Active = touches.TryGetValue(fingerId0, out touch0) && !touch0.IsEnded;
	                        bool touch1Active = touches.TryGetValue(fingerId1, out touch1) && !touch1.IsEnded;
	                        if (touch0Active && touch1Active)
	                        {
		                        if(onPinchZoomCallback != null)
		                        {
									onPinchZoomCallback(touch0.position, touch0.oldPosition, touch1.position, touch1.oldPosition);
		                        }
						} 
	                        else 
	                        {
		                         // With the transition allowed, the redo lets a remaining finger
		                         // start a new single touch; otherwise input waits until every
		                         // finger lifts.
		                         if (allowDragToPinchTransition)
		                         {
									currentState = State.NoTouch;
		                         }
		                         else
		                         {
									currentState = State.WaitingForRelease;
		                         }
								redoEvaluation = true;
	                        }
						break;
					
					case State.WaitingForRelease:
						if (activeTouches.Count == 0)
						{
							// No redo, so new touches are handled from the next frame.
							currentState = State.NoTouch;
						}
						break;
				}
			} while (redoEvaluation);

			CleanUpTouches();

			// The callback fires only when isBusy changes.
			if (currentState == State.NoTouch)
			{
				if(isBusy)
				{
					isBusy = false;
					if(onBusyFlagCallback != null)
						onBusyFlagCallback(isBusy);
				}
				
			}
			else if(!isBusy)
			{
				isBusy = true;
				if(onBusyFlagCallback != null)
					onBusyFlagCallback(isBusy);
			}
		}
		
		private void UpdateTouchesFromMouse()
		{
			// -1 is also the pointer ID Unity's EventSystem uses for the left mouse button, so the
			// UI checks work for this finger.
			int simulatedFingerId = -1;
			bool mouse0Down = Input.GetMouseButton(0);
			if (!mouse0Down)
			{
				// Marked Ended with its final position; CleanUpTouches removes it at the end of
				// this Update.
				if (touches.ContainsKey(simulatedFingerId))
				{
					touches[simulatedFingerId].phase = TouchPhase.Ended;
					touches[simulatedFingerId].position = Input.mousePosition;
				}
			}
			else
			{
				if (touches.ContainsKey(simulatedFingerId))
				{
					touches[simulatedFingerId].phase = TouchPhase.Moved;
					touches[simulatedFingerId].oldPosition = touches[simulatedFingerId].position;
					touches[simulatedFingerId].position = Input.mousePosition;
				}
				else
				{
					// oldPosition stays Vector3.zero until the next update copies position into
					// it.
					touches.Add(simulatedFingerId, new TouchInfo(simulatedFingerId, Input.mousePosition, TouchPhase.Began));

					if (onTouchRegisteredCallback != null)
					{
						bool canvasTouch = EventSystem.current.IsPointerOverGameObject(simulatedFingerId) ? true : false;
						onTouchRegisteredCallback(canvasTouch);
					}
				}
			}
		}

		private void UpdateTouchesFromTouchScreen()
		{
			int totalTouchCount = Input.touchCount;
			for (int i = 0; i < totalTouchCount; ++i)
			{
				var touch = Input.GetTouch(i);
				//Update existing touch
				if (touches.TryGetValue(touch.fingerId, out var touchInfo))
				{
					touchInfo.phase = touch.phase;
					touchInfo.oldPosition = touchInfo.position;
					touchInfo.position = touch.position;
				}
				else
				{
					//Create a new touch
					touches.Add(touch.fingerId, new TouchInfo(touch.fingerId, touch.position, touch.phase));
					if (onTouchRegisteredCallback != null)
					{
						bool canvasTouch = EventSystem.current.IsPointerOverGameObject(touch.fingerId) ? true : false;
						onTouchRegisteredCallback(canvasTouch);

					}
				}
			}
		}

		private void CleanUpTouches()
		{
			// clean up touches
			HashSet<int> touchesToRemove = new HashSet<int>();
			foreach (KeyValuePair<int, TouchInfo> kvp in touches)
			{
				if (kvp.Value.phase == TouchPhase.Ended || kvp.Value.phase == TouchPhase.Canceled)
				{
					touchesToRemove.Add(kvp.Key);
				}
			}

			foreach (int key in touchesToRemove)
			{
				touches.Remove(key);
			}
		}
		
		public bool ScreenCurrentlyTouched
		{
			get
			{
				foreach (KeyValuePair<int, TouchInfo> kvp in touches)
				{
					if (!kvp.Value.IsEnded)
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Left Alt plus mouse fakes a pinch. On the first frame, if touches is empty, finger 0 is
		/// placed 100 pixels right of the mouse and finger 1 at the mouse. Later frames keep finger
		/// 0 fixed and move finger 1 with the mouse. The first frame leaves oldPos0 and oldPos1 at
		/// zero, so PinchZoom is set only from the second frame.
		/// </summary>
		private void FakePinchZoom(List<TouchInfo> activeTouches)
		{
			if (Input.GetKey(KeyCode.LeftAlt))
			{
				// simulate a pinch zoom using the mouse
				Vector3 oldPos0 = Vector3.zero;
				Vector3 oldPos1 = Vector3.zero;
				if (touches.Count == 0)
				{
					Vector3 offset = new Vector3(100, 0, 0);

					TouchInfo touch0 = new TouchInfo(0, Input.mousePosition + offset, TouchPhase.Began);
					touches.Add(0, touch0);

					TouchInfo touch1 = new TouchInfo(1, Input.mousePosition, TouchPhase.Began);
					touches.Add(1, touch1);

					touches[0].oldPosition = Input.mousePosition + offset;
					touches[1].oldPosition = Input.mousePosition;
				}
				else
				{
					oldPos0 = touches[0].position;
					oldPos1 = touches[1].position;

					touches[1].position = Input.mousePosition;

					touches[0].oldPosition = oldPos0;
					touches[1].oldPosition = oldPos1;
				}

				activeTouches.Clear();
				activeTouches.Add(touches[0]);
				activeTouches.Add(touches[1]);

				if ((oldPos0 - oldPos1).magnitude > 0)
				{
					currentState = State.PinchZoom;
				}

				fingerId0 = activeTouches[0].fingerId;
				fingerId1 = activeTouches[1].fingerId;
			}
			else if (Input.GetKeyUp(KeyCode.LeftAlt))
			{
				currentState = State.NoTouch;
				touches.Clear();
				activeTouches.Clear();
			}
		}
	}
}
