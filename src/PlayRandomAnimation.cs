/*
 * Every 8 to 14 seconds, fires one of two animation triggers on one randomly picked animator from
 * the array. All triggers are cleared at the start of each frame, so a trigger set in one frame is
 * cleared again in the next.
 */
using UnityEngine;

public class PlayRandomAnimation : MonoBehaviour {

    private float _idleTimer;
    private float _minTimeBetweenIdle = 8f;
    private float _maxTimeBetweenIdle = 14f;
    public Animator[] AnimatorArr;

    // Use this for initialization
    void Start () {

        // The float overload of Random.Range includes both ends, so the first pick fires between 8
        // and 14 seconds after Start.
        _idleTimer = Time.time + Random.Range(_minTimeBetweenIdle, _maxTimeBetweenIdle);

    }

    // Update is called once per frame
    void Update()
    {
        //reset all triggers
        foreach (Animator animator in AnimatorArr)
        {
            animator.ResetTrigger("IsPlaying0");
            animator.ResetTrigger("IsPlaying1");
        }

        //Get random idle behaviour
        if (_idleTimer < Time.time)
        {
            _idleTimer = Time.time + Random.Range(_minTimeBetweenIdle, _maxTimeBetweenIdle);

            // The int overload excludes its upper bound, so the index runs from 0 to Length-1.
            int randomAnimator = Random.Range(0, AnimatorArr.Length);

            // Yields 0 or 1, so exactly one of the two branches below runs.
            int rand = Random.Range(0, 2);
            if (rand == 0)
            {                
                AnimatorArr[randomAnimator].SetTrigger("IsPlaying0");
            }
            else if (rand == 1)
            {
                AnimatorArr[randomAnimator].SetTrigger("IsPlaying1");
            }
        }        
    }
}
