/*
 * Shows one impact by toggling and playing groups of child particle systems. Impact shows either
 * the basic or the laser group, switches fire, explosive, tar and crit on or off, and plays
 * sounds. PierceAndOrRicochet hides the basic, laser, fire and tar groups and adds pierce,
 * ricochet or explosive groups. PreDestroy stops every particle system, inactive ones included.
 */
using UnityEngine;

public class ImpactEffect : DestroyAfter
{
    [SerializeField]
    private GameObject basicEffect;

    [SerializeField]
    private GameObject laserEffect;

    [SerializeField]
    private GameObject fireEffect;

    [SerializeField]
    private GameObject explosiveEffect;

    [SerializeField]
    private GameObject tarEffect;

    [SerializeField]
    private GameObject critEffect;

    [SerializeField]
    private GameObject pierceEffect;

    [SerializeField]
    private GameObject ricochetEffect;

    /// <summary>
    /// Pierce and ricochet are only switched on here, never off, so they stay active until
    /// something else hides them. Explosive is set to match its flag either way.
    /// </summary>
    public void PierceAndOrRicochet(bool pierce, bool ricochet, bool explosive)
    {
        basicEffect.SetActive(false);
        laserEffect.SetActive(false);
        fireEffect.SetActive(false);
        tarEffect.SetActive(false);
        if (pierce)
        {   
            pierceEffect.SetActive(true);
            foreach (ParticleSystem ps in pierceEffect.GetComponentsInChildren<ParticleSystem>())
            {
                ps.Play();
            }
        }
        
        
        if (ricochet)
        {          
            ricochetEffect.SetActive(true);
            foreach (ParticleSystem ps in ricochetEffect.GetComponentsInChildren<ParticleSystem>())
            {
                ps.Play();
            }
        }
         

        if (explosive)
        {
            explosiveEffect.SetActive(true);
            foreach (ParticleSystem ps in explosiveEffect.GetComponentsInChildren<ParticleSystem>())
            {
                ps.Play();
            }
        }
        else
            explosiveEffect.SetActive(false);
    }

    /// <summary>
    /// Exactly one of the basic and laser groups is shown, and the other groups follow their flags.
    /// Pierce and ricochet are left as they are. A crit adds a second, louder sound on top of the
    /// standard one played first.
    /// </summary>
    public void Impact(bool laser, bool fire, bool explosion, bool tar, bool crit)
    {
        SoundManager.PlaySoundAt(GameSound.Gameplay_Impact_Standard, transform.position, 0.7f);
        if (!laser)
        {
            laserEffect.SetActive(false);
            basicEffect.SetActive(true);
            foreach (ParticleSystem ps in basicEffect.GetComponentsInChildren<ParticleSystem>())
            {
                ps.Play();
            }
        }
        else
        {
            basicEffect.SetActive(false);
            laserEffect.SetActive(true);
            foreach (ParticleSystem ps in laserEffect.GetComponentsInChildren<ParticleSystem>())
            {
                ps.Play();
            }
        }
        
        if (fire)
        {
            fireEffect.SetActive(true);
            foreach (ParticleSystem ps in fireEffect.GetComponentsInChildren<ParticleSystem>())
            {
                ps.Play();
            }
        }
        else
            fireEffect.SetActive(false);

        if (explosion)
        {
            explosiveEffect.SetActive(true);
            foreach (ParticleSystem ps in explosiveEffect.GetComponentsInChildren<ParticleSystem>())
            {
                ps.Play();
            }
        }
        else
            explosiveEffect.SetActive(false);

        if (tar)
        {
            tarEffect.SetActive(true);
            foreach (ParticleSystem ps in tarEffect.GetComponentsInChildren<ParticleSystem>())
            {
                ps.Play();
            }
        }
        else
            tarEffect.SetActive(false);

        if (crit)
        {
            critEffect.SetActive(true);
            foreach (ParticleSystem ps in critEffect.GetComponentsInChildren<ParticleSystem>())
            {
                ps.Play();
            }
            SoundManager.PlaySoundAt(GameSound.Gameplay_Impact_CritHit, transform.position, 1f);
        }
        else
            critEffect.SetActive(false);

    }

    protected virtual void PreDestroy()
    {
        // Passing true includes inactive children, so groups hidden by the flags are stopped too.
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            ps.Stop();
    }
}
