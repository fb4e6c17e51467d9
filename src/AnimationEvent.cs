/*
 * Records when an animation has finished, then applies the end action chosen by m_Type.
 * GetAnimationEnd reports the finished flag, which OnEnable and RestartAnimation clear so a reused
 * or replayed object reads as unfinished again.
 */
using UnityEngine;
using System.Collections;

public class AnimationEvent : MonoBehaviour
{
    public AnimationEventType m_Type;

    private bool m_bAnimationEnd = false;

    public bool GetAnimationEnd()
    {
        return m_bAnimationEnd;
    }

    void OnEnable()
    {
        m_bAnimationEnd = false;
    }

    public void OnAnimationEnd()
    {

        m_bAnimationEnd = true;

        // The flag is set before the action starts, so GetAnimationEnd already returns true during
        // the 0.1 second wait before destruction.
        StartCoroutine("AnimationEventDo");

    }

    IEnumerator AnimationEventDo()
    {

        switch (m_Type)
        {
            case AnimationEventType.DestroyParent:
                {

                    yield return new WaitForSeconds(0.1f);

                    Destroy(transform.parent.gameObject);
                }
                break;

            case AnimationEventType.DestroyThis:
                {

                    yield return new WaitForSeconds(0.1f);

                    Destroy(gameObject);
                }
                break;

            case AnimationEventType.DeActive:
                {

                    gameObject.SetActive(false);
                }
                break;

            case AnimationEventType.SendMessage:
                {


                }
                // The SendMessage case has an empty body, so it only ends the coroutine.
                break;
        }

        yield return null;

    }





    public void RestartAnimation()
    {

        m_bAnimationEnd = false;

        // Replays from normalized time 0 on layer -1, with the flag cleared so the next end is
        // detected again.
        gameObject.GetComponent<Animator>().Play(0, -1, 0f);

    }


    public void StopAnimation()
    {

        // Leaves the Animator running; it only marks the end and runs the m_Type action early.
        OnAnimationEnd();
    }




}
