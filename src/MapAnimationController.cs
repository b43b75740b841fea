/*
 * Plays idle-break animations on a group of child characters at a fixed interval and returns them
 * to the positions they had at Awake. Every interval seconds it fires BreakIdle on each child's
 * body and eye animators, but only when all are in an idle-tagged state, and it can show just one
 * random child. On enable it resets all animators and positions, repeats that reset over the next
 * two LateUpdates and turns root motion on after the first; on disable it resets and turns root
 * motion off.
 */
using UnityEngine;
using System.Collections.Generic;
using Util;

public class MapAnimationController : MonoBehaviour
{
	public float interval = 2f;

	float timer;
	public bool shuffleVisibleCharacter;

    List<Vector3> initialPositions;
    bool onEnableResetRequest;

	bool firstFrameRendered;

    void Awake()
    {
        initialPositions = new List<Vector3>();
		// Indexes match child order, so Reset and Update assume the children keep their count and
		// order after Awake.
		for (int i = 0; i < transform.childCount; i++)
		{
			initialPositions.Add(transform.GetChild(i).position);
		}
    }

	// Use this for initialization
	void Start()
	{
		timer = interval;
	}

    void Reset()
    {
		timer = interval;
        for (int i = 0; i < transform.childCount; i++)
        {
			Transform child = transform.GetChild(i);

            // reset with animator
            Animator anim = child.GetComponent<Animator>();
            anim.StopPlayback();
            anim.Rebind();  // reset everything to default values
            anim.Play("Anger_Idle", 0, 0f);

			child.transform.position = initialPositions[i];
        }
    }

    void OnEnable()
    {
        Reset();

		firstFrameRendered = false;
        onEnableResetRequest = true;
    }

	void OnDisable()
    {
        Reset();
		// before the animation controller is disabled, disable root
		// motion so that characters don't go out of the screen
        for (int i = 0; i < transform.childCount; i++)
        {
			Transform child = transform.GetChild(i);
			Animator anim = child.GetComponent<Animator>();
            anim.applyRootMotion = false;
        }
    }

    void TriggerAnimations()
    {
		// don't trigger anything if an animation is already playing
		for (int i = 0; i < transform.childCount; i++)
		{
            Animator anim = transform.GetChild(i).GetComponent<Animator>();

            if ( null != anim )
            {
                if ( !anim.GetCurrentAnimatorStateInfo(0).IsTag("idle") )
                {
                    // A single child outside an idle-tagged state blocks the trigger for all of
                    // them, so characters break idle together.
                    return;
                }
			}
		}

		for (int i = 0; i < transform.childCount; i++)
		{
            if (shuffleVisibleCharacter)
            {
                MeshHelper.SetVisibility(transform.GetChild(i).gameObject, false);
            }

            Animator anim = transform.GetChild(i).GetComponent<Animator>();
            anim.SetTrigger("BreakIdle");

            // also animate eyes
            Animator eyeAnim = transform.GetChild(i).FindChildRecursive("Char Eyes Angry").GetComponent<Animator>();
            if (eyeAnim != null)
            {
                eyeAnim.SetTrigger("BreakIdle");
            }
		}

        // Random.Range with integers excludes the upper bound, so any child index from 0 to
        // childCount - 1 can be picked.
        MeshHelper.SetVisibility(transform.GetChild(Random.Range(0, transform.childCount)).gameObject, true);
    }

	void Update()
	{
		timer -= Time.deltaTime;

		if( timer < 0f )
		{
			TriggerAnimations();
			// Overshoot carries into the next wait: with interval 2 and timer at -0.05, the next
			// trigger comes 1.95 s later.
			timer = interval + timer;
		}

		// make sure that they don't get offset during transitions
		for (int i = 0; i < transform.childCount; i++)
		{
			Animator anim = transform.GetChild(i).GetComponent<Animator>();
			if( null != anim) 
			{
				if( anim.IsInTransition(0) )
				{
					if(anim.GetNextAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("Anger_Idle"))
                    {
						transform.GetChild(i).position = initialPositions[i];
					}
				}

			}
		}
	}

    void LateUpdate()
    {
        if (this.onEnableResetRequest == true)
        {
            Reset();
            this.onEnableResetRequest = false;
        }

        // First LateUpdate after enable: root motion comes on and another reset is requested, so
        // the next LateUpdate resets once more and clears the flag.
        if(firstFrameRendered == false)
        {
			firstFrameRendered = true;
            onEnableResetRequest = true;
            for (int i = 0; i < transform.childCount; i++)
            {
				Transform child = transform.GetChild(i);
                Animator anim = child.GetComponent<Animator>();
                anim.applyRootMotion = true;
            }
        }
    }
}
