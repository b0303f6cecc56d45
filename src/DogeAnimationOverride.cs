/*
 * Whenever enabled, puts this object's avatar and override controller onto the nearest Animator on
 * it or its parents, so that shared rig animates as this character.
 */
using UnityEngine;

public class DogeAnimationOverride : MonoBehaviour
{
    public string dogeName = "Doge";
    public Avatar dogeAvatar;
    public AnimatorOverrideController animatorOverride;

    private void OnEnable()
    {
        ActivateAnimations();
    }

    public void ActivateAnimations()
    {
        Animator animator = transform.GetComponentInParent<Animator>();
        animator.avatar = dogeAvatar;
        animator.runtimeAnimatorController = animatorOverride;
       
    }



}
