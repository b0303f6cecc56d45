/*
 * Tracks a boss's health and reacts to hits from an object named "Bat". Each counted trigger entry
 * removes 25 of 100 health, updates a fill bar, and starts a 0.7-second cooldown that Update
 * counts down each frame. Reaching zero fires the animator's "death" trigger and hides the bar
 * background.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class BossController : MonoBehaviour
{
    public MeshCollider dogeCollider;
    private Animator _animator;
    
    public Image healthImage;
    public Image backgroundHealthImage;

    private float _health = 100f;
    
    private void Start()
    {
        _animator = GetComponent<Animator>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        print(collision.gameObject.name);
    }

    private float _dmgCooldown = 0f;
    private void OnTriggerEnter(Collider other)
    {
        print(other.gameObject.name);
        if (other.gameObject.name == "Bat")
        {
            TakeDamage();
        }
    }

    private void Update()
    {
        _dmgCooldown -= Time.deltaTime;
    }

    private void TakeDamage()
    {
        // Hits within 0.7 s of the last counted one, and hits on a dead boss, are ignored.
        if (_dmgCooldown > 0 || _health <= 0) return;
        
        // Four counted hits take health from 100 to 0; after the first hit, fillAmount is 75 / 100
        // = 0.75.
        _health -= 25f;
        healthImage.fillAmount = _health / 100;
        _dmgCooldown = 0.7f;
        if (_health <= 0)
        {
            _animator.SetTrigger("death");
            backgroundHealthImage.enabled = false;
        }
    }
}
