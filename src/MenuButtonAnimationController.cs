/*
 * Fades a button's two glow images in on hover or selection and out on pointer exit or
 * deselection, running one fade at a time. A selected button ignores pointer enter and exit, so
 * its glow stays lit until it is deselected.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuButtonAnimationController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{

    /// <summary>
    /// Alpha change per second, so a full fade from 0 to 1 takes about a quarter of a second.
    /// </summary>
    private float _alphaSpeed = 4f;


    private Image _glowImage, _backgroundGlow;

    /// <summary>
    /// Holds the running fade so the next event can stop that exact instance before starting the
    /// opposite one.
    /// </summary>
    private IEnumerator _changeAlphaCoroutine;

    private bool _isSelected;

    private Color _tempColor;

    void Awake()
    {
        _backgroundGlow = transform.GetChild(0).GetComponent<Image>();
        _glowImage = transform.GetChild(2).GetComponent<Image>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_isSelected) return;
        if (_changeAlphaCoroutine != null) StopCoroutine(_changeAlphaCoroutine);
        _changeAlphaCoroutine = ChangeAlpha(true);
        StartCoroutine(_changeAlphaCoroutine);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (_isSelected) return;
        if (_changeAlphaCoroutine != null) StopCoroutine(_changeAlphaCoroutine);
        _changeAlphaCoroutine = ChangeAlpha(false);
        StartCoroutine(_changeAlphaCoroutine);
    }

    private IEnumerator ChangeAlpha(bool fadeIn)
    {
        if (_isSelected) yield break;
        // Both images receive the glow image's whole colour, so the background glow takes on its
        // RGB as well as its alpha.
        _tempColor = _glowImage.color;
        if (fadeIn)
        {
            while (_tempColor.a < 1)
            {
                _tempColor.a += (Time.deltaTime * _alphaSpeed);
                _glowImage.color = _tempColor;
                _backgroundGlow.color = _tempColor;
                yield return null;
            }
        }
        else
        {
            while (_tempColor.a > 0)
            {
                _tempColor.a -= (Time.deltaTime * _alphaSpeed);
                _glowImage.color = _tempColor;
                _backgroundGlow.color = _tempColor;
                yield return null;
            }
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (_changeAlphaCoroutine != null) StopCoroutine(_changeAlphaCoroutine);
        _changeAlphaCoroutine = ChangeAlpha(true);
        StartCoroutine(_changeAlphaCoroutine);
        // Set after StartCoroutine because the coroutine checks _isSelected on its first step,
        // which runs during that call. Set earlier, the fade-in would stop at once.
        _isSelected = true;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        // Cleared first for the same reason, so the fade-out is not cancelled by its own check.
        _isSelected = false;
        if (_changeAlphaCoroutine != null) StopCoroutine(_changeAlphaCoroutine);
        _changeAlphaCoroutine = ChangeAlpha(false);
        StartCoroutine(_changeAlphaCoroutine);
    }
}
