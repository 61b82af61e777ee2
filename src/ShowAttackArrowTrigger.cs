/*
 * Shows a named UI arrow image and bobs it along x or y for StopArrowPointerTime seconds.
 * ExecuteAction finds the arrow under the PlayerUI menu, records its starting coordinate and
 * starts StopArrow; Update then moves it while _moveArrow is set, and StopArrow clears that flag
 * and hides the arrow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class ShowAttackArrowTrigger : CampaignActionTrigger
{
    Image _arrow;
    bool _moveArrow = false;

    float currentValue;

    public float StopArrowPointerTime = 3f;

    public string ArrowName = string.Empty;
    
    public bool LeftRight = true;

    /// <summary>
    /// The bounce range is -20 to 20 local units at 50 units per second, so a full sweep from one
    /// bound to the other takes 0.8 seconds.
    /// </summary>
    int maxValue = 20;

    int minValue = -20;

    int direction = 50;

    public ShowAttackArrowTrigger() { }

    public override void ExecuteAction()
    {
        Transform GameUI = UIManager.Instance.ActivateMenu("PlayerUI").transform;

        _arrow = UIManager.Instance.FindImage(GameUI, ArrowName);

        if(_arrow != null)
        {
            _moveArrow = true;

            _arrow.gameObject.SetActive(true);

            if (LeftRight)
            {
                currentValue = _arrow.transform.localPosition.x;
            }
            else
            {
                currentValue = _arrow.transform.localPosition.y;
            }

            StartCoroutine(StopArrow());
        } 
    }

    public void Update()
    {
        if (_moveArrow)
        {
            currentValue += Time.deltaTime * direction;

            // Clamping at the bound snaps an arrow that starts outside the range: from x = 100,
            // the first frame sets it to 20 and reverses direction.
            if (currentValue >= maxValue)
            {
                direction *= -1;
                currentValue = maxValue;
            }
            else if (currentValue <= minValue)
            {
                direction *= -1;
                currentValue = minValue;
            }

            if (LeftRight)
            {
                _arrow.transform.localPosition = new Vector3(currentValue, _arrow.transform.localPosition.y, _arrow.transform.localPosition.z);
            }
            else
            {
                _arrow.transform.localPosition = new Vector3(_arrow.transform.localPosition.x, currentValue, _arrow.transform.localPosition.z);
            }
        }
    }

    IEnumerator StopArrow()
    {
        yield return new WaitForSeconds(StopArrowPointerTime);

        _moveArrow = false;

        _arrow.gameObject.SetActive(false);
    }
}
