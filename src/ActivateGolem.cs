/*
 * Each Left Alt press sets an animator trigger, alternating between the two: the first press sets
 * TriggerAction, the next TriggerConvert, and so on, with isActivated tracking which one comes
 * next.
 */
using UnityEngine;

public class ActivateGolem : MonoBehaviour
{
    private Animator m_oAnimator = null;
    public Animator oAnimator { get { return m_oAnimator; } set { m_oAnimator = value; } } 

    private bool isActivated = false;

    void Start()
    {
        m_oAnimator = GetComponent<Animator>();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.LeftAlt))
        {
            if (isActivated)
            {
                oAnimator.SetTrigger("TriggerConvert");
            }
            else
            {
                oAnimator.SetTrigger("TriggerAction");
            }
            
            isActivated = !isActivated;
        }
    }

}
