/*
 * Flashes HUD ability icons: ActivateSpell runs a coroutine that shows the on sprite for a tenth
 * of a second and then restores the off sprite.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DogeAttacksController : MonoBehaviour
{

    public Image jetpackImage;
    public Sprite jetpackOff;
    public Sprite jetpackOn;
    
    public Image attackImage;
    public Sprite attackOff;
    public Sprite attackOn;
    
    public Image bladestormImage;
    public Sprite bladestormOff;
    public Sprite bladestormOn;

    public Image dashImage;
    public Sprite dashOff;
    public Sprite dashOn;

    public Image riftImage;
    public Sprite riftOn;


    public void ActivateSpell(Image image, Sprite off, Sprite on)
    {
        StartCoroutine(AttackActivationAnimation(image, off, on));
    }

    private IEnumerator AttackActivationAnimation(Image image, Sprite off, Sprite on)
    {
        image.sprite = on;
        // When flashes overlap on one image, each coroutine restores the off sprite once its own
        // timer runs out.
        yield return new WaitForSeconds(0.1f);
        image.sprite = off;
    }
}
