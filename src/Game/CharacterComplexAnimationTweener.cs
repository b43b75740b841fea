/*
 * Moves one character of a group along a shared path one cell at a time, driven by a
 * CharacterAnimationController that reports path length, free cells, directions and positions.
 * Per-step state lives in character.anim. When a step's normalized time t reaches 1,
 * ComputeNextTarget derives the next step and that result replaces anim. Characters with index
 * above 0 stay frozen until controller.releaseRest is set, which the index 0 character does when
 * it leaves Ready on its very first animation. The tween sets done and calls onFinish once target
 * plus index reaches the end of the path.
 */
using System;
using Util.Tweens;
using UnityEngine;
using LevelDesigner;
using Util;

namespace Game
{
	public class CharacterComplexAnimationTweener : Tweener {
		private CharacterAnimationController controller;
		private CharacterLogic character;
		private int index;

		public CharacterComplexAnimationTweener(CharacterAnimationController characterAnimationController, CharacterLogic character, int index) : base() {
			this.controller = characterAnimationController;
			this.character = character;
			this.index = index;
		}

		public override void Start () {
			base.Start ();
			// Higher indices start further back, e.g. with 5 characters index 0 starts at 4 and
			// index 4 at 0.
			character.anim.origin = controller.GetCharacterAmount () - index - 1;
			character.anim.target = controller.GetCharacterAmount () - index - 1;
			character.anim.maxTarget = character.anim.target;
			character.anim.state = CharacterLogic.CharacterState.Waiting;
			// Staggers the first wait by index, e.g. index 2 waits about 0.2 seconds after release
			// before its first step.
			character.anim.duration = 0.00001f + index * 0.1f;
		}

		private bool IsVeryFirstAnimation() {
			// For index 0 this holds only while origin is still its start value, amount - 1, e.g.
			// 4 of 5 characters.
			return index == character.anim.origin - controller.GetCharacterAmount() + 1;
		}

		private bool IsFirstAnimation () {
			return character.anim.origin == character.anim.target;
		}

		/// <summary>
		/// Builds the next step from the current one. It finishes at the path end, waits briefly if
		/// the next cell is blocked, and otherwise advances one cell and records how far the
		/// straight run reaches.
		/// </summary>
		private CharacterLogic.AnimationProperties ComputeNextTarget() {
			CharacterLogic.CharacterState newState = CharacterLogic.CharacterState.Moving;
			CharacterLogic.AnimationProperties nextProps = new CharacterLogic.AnimationProperties ();
			int target = character.anim.target;
			nextProps.target = target;
			nextProps.origin = character.anim.origin;
			nextProps.start = character.anim.start;
			nextProps.lastDirection = character.anim.direction;
			nextProps.launched = false;
			nextProps.maxTarget = nextProps.target;

			int simulationIndex = index;
			// E.g. with path length 10, index 2 finishes once target reaches 7.
			if (target + simulationIndex >= controller.GetPathLength() - 1) {
				nextProps.direction = CharacterLogic.WalkDirection.Neutral;
				nextProps.state = CharacterLogic.CharacterState.Finished;
				return nextProps;
			}

			if (controller.IsTargetAvailable (target + 1, simulationIndex)) {
				CharacterLogic.WalkDirection newWalkDirection = controller.GetWalkDirectionFromPath (target);
				// length counts consecutive steps in one direction, and a turn resets it to 0 and
				// moves start to the turn point.
				if (newWalkDirection != character.anim.direction) { // direction change
					nextProps.length = 0;
					nextProps.start = nextProps.target;
				} else {
					nextProps.length = character.anim.length + 1;
				}
				nextProps.direction = newWalkDirection;
				target++;
			}
			// Blocked: a near-zero duration makes Update call this again about one frame later.
			if (nextProps.target == target) { // SKIP
				nextProps.timer = 0;
				nextProps.duration = 0.00001f;
				nextProps.state = CharacterLogic.CharacterState.Waiting;
				return nextProps;
			}
			int maxTarget = target;
			// Scans ahead while cells are free and the direction is unchanged, so maxTarget marks
			// the end of the straight run that Duration and the free-fall check use.
			while (controller.IsTargetAvailable(maxTarget + 1, simulationIndex)) {
				CharacterLogic.WalkDirection newWalkDirection = controller.GetWalkDirectionFromPath (maxTarget);
				if (newWalkDirection != nextProps.direction) {
					break;
				}
				maxTarget++;
			}
			nextProps.target = target;
			nextProps.maxTarget = maxTarget;

			// Only the lead character on its very first step passes through Ready, which waits for
			// the animator to reach a Move state.
			if (index == 0 && IsVeryFirstAnimation()) {
				newState = CharacterLogic.CharacterState.Ready;
			}

			nextProps.location = controller.GetPosition(index, target - 1);
			nextProps.destination = controller.UpdatePosition(index, target);
            nextProps.duration = 0.1f;
			nextProps.timer = 0;
			nextProps.state = newState;
			return nextProps;
		}

		private bool UseSameDirection (int target, int offset) {
			CharacterLogic.WalkDirection direction = controller.GetWalkDirectionFromPath (target);
			if (target < character.anim.target + 1) {
				character.anim.direction = direction;
				return true;
			}
			return character.anim.direction == direction;
		}

		/// <summary>
		/// Returns the divisor for the step timer. Down steps on runs of two or more cells read
		/// downCurve at t + length, capped at 8. Other steps on runs of three or more read the
		/// horizontal curve only within the last four cells of the run; for example, with start 0,
		/// maxTarget 6 and length 4, the curve is read at (t + 2) / 4. Otherwise the divisor is a
		/// fixed 0.07 or 0.12.
		/// </summary>
		public float Duration (float t) {
			float maxMove = 4f;
			AnimationCurve myCurve = character.horizontalCurve;
			int length =  character.anim.maxTarget - character.anim.start;
			switch (character.anim.direction) {
				case CharacterLogic.WalkDirection.Down:
					maxMove = 8f;
					if (length >= 2) {
						myCurve = character.downCurve;
					} else {
						return 0.12f;
					}
					if (t + character.anim.length > maxMove) {
						return myCurve.Evaluate (maxMove);
					}
					return myCurve.Evaluate (t + character.anim.length);
			}
			if (length >= 3) {
				if (character.anim.origin >= character.anim.maxTarget - 4) {
					return myCurve.Evaluate((t + (character.anim.length - length + 4)) / (4f));
				} else {
					return 0.07f;
				}
			} else {
				return 0.12f;
			}
		}

		public bool ShouldForceStateChange () {
			// Reads the base layer and is true only when it is not in a transition and is in one
			// of the four Move states.
			return !character.GetAnimator ().IsInTransition (0)
				&& (character.GetAnimator ().GetCurrentAnimatorStateInfo (0).IsName ("MoveUp")
				|| character.GetAnimator ().GetCurrentAnimatorStateInfo (0).IsName ("MoveRight")
				|| character.GetAnimator ().GetCurrentAnimatorStateInfo (0).IsName ("MoveDown")
				|| character.GetAnimator ().GetCurrentAnimatorStateInfo (0).IsName ("MoveLeft"));
		}

		public bool IsLongMovement() {
			return character.anim.maxTarget > character.anim.target + 1;
		}

		public override void Update () {
			if (!started) {
				Start ();
			}
			if (!done) {
				// Followers stay frozen until the lead releases them.
				if (index > 0 && !controller.releaseRest) {
					return;
				}
				float t = character.anim.timer / character.anim.duration;
				// Runs once per step: it picks downVariant 0, 1 or 2 and fires the free fall when
				// a downward run longer than three cells starts from its first cell.
				if (character.anim.launched == false) {
					character.GetAnimator().SetInteger("downVariant", UnityEngine.Random.Range(0,3));
					if (character.anim.origin == character.anim.start
					    && character.anim.maxTarget > character.anim.start + 3
					    && character.anim.direction == CharacterLogic.WalkDirection.Down
					    && IsVeryFirstAnimation () == false) {
						character.GetAnimator().SetTrigger("freeFall");
                        App.StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Minion_Freefall", false);
					}
					character.anim.launched = true;
				}
				switch (character.anim.state) {
				case CharacterLogic.CharacterState.Waiting:
					t = character.anim.timer / character.anim.duration;
					character.anim.timer += UnityEngine.Time.deltaTime;
					break;
				case CharacterLogic.CharacterState.Ready:
					character.GetAnimator ().SetBool ("longMove", true);
					character.CurrentAction = CharacterLogic.GetActionFromWalkDirection (character.anim.direction);
					character.GetEyesAnimator().SetInteger("direction", (int)character.CurrentAction);
					character.GetEyesAnimator().SetTrigger("starting");

					if (ShouldForceStateChange ()) {
						character.GetAnimator ().SetBool ("longMove", false);
						character.anim.state = CharacterLogic.CharacterState.Moving;
						if (IsVeryFirstAnimation()) {
							controller.releaseRest = true;
						}
					}
					break;
				case CharacterLogic.CharacterState.Moving:
                    character.GetAnimator().SetBool("longMove", false);
                    character.CurrentAction = CharacterLogic.GetActionFromWalkDirection(character.anim.direction);
					character.anim.timer += UnityEngine.Time.deltaTime;
					// The previous t is passed to Duration, so the curve is read one frame behind.
					t = character.anim.timer / Duration (t);
                    t = EaseValue(UnityEngine.Mathf.Clamp(t, 0, 1), easingCurve);
					// The unclamped lerp lets an easing result outside 0..1 place the character
					// past location or destination.
					controller.SetPosition (index, GameMath.LerpWithoutClamping(character.anim.location, character.anim.destination, t));
					// Once a move starts, origin equals target, so IsVeryFirstAnimation stops
					// holding for the lead.
					character.anim.origin = character.anim.target;
					break;
				case CharacterLogic.CharacterState.Finished:
					break;
				}
				if (t >= 1) {
					character.nextAnim = ComputeNextTarget ();
					if (character.nextAnim.state == CharacterLogic.CharacterState.Moving) {
						character.GetAnimator ().SetBool ("longMove", false);
					}
					if (character.nextAnim.state == CharacterLogic.CharacterState.Waiting) {
						character.GetAnimator().SetBool("longMove", true);
						character.CurrentAction = CharacterLogic.ActionType.Idle;
					}
					if (character.nextAnim.state == CharacterLogic.CharacterState.Finished) {
						character.GetEyesAnimator().SetInteger("direction", (int)character.CurrentAction);
						character.GetEyesAnimator().SetTrigger("finishing");
						character.GetAnimator().SetBool("longMove", true);
						character.CurrentAction = CharacterLogic.ActionType.Idle;
						// Setting done stops all later Update work for this tween.
						done = true;
						if (onFinish != null) {
							onFinish();
						}
					}
					character.anim = character.nextAnim;
				}
				// Refreshed every frame, so both anim and nextAnim point at the far end of the
				// current straight run.
				character.anim.maxDesitnation = controller.GetPosition(index, character.nextAnim.maxTarget);
				character.nextAnim.maxDesitnation = character.anim.maxDesitnation;
			}
		}
	}
}
