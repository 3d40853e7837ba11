/*
 * Drives a chest-opening animation. On first use it creates the sparkle and glow particle
 * instances under their parents and registers both with ParticleAnimationHooks.
 * StartChestRevealAnimation stores a callback and fires the Open trigger, after which animation
 * events call EmitNewReward to fire Bounce and EmitReward to run the stored callback.
 */
using UnityEngine;
using JALMELIO.Extension;

public class ChestRevealAnimationHooks : MonoBehaviour
{
    [Header("Explode Particles")]
    public ParticleSystem sparklesParticleSystem;
    public Transform sparklesParticleParent;

    [Header("Shake Particles")]
    public ParticleSystem glowParticleSystem;
    public Transform glowParticleParent;
    
    [Header("ParticleAnimationHooks")]
    public ParticleAnimationHooks particleHooks;

    private ParticleSystem _instancedSparklesParticle;
    public ParticleSystem instancedSparklesParticle
    {
        get
        {
            // Each getter initializes lazily, so the properties work even when they are used
            // before Awake has run.
            Initialize();
            return this._instancedSparklesParticle;
        }
        set
        {
            this._instancedSparklesParticle = value;
        }
    }

    private ParticleSystem _instancedGlowParticle;
    public ParticleSystem instancedGlowParticle
    {
        get
        {
            Initialize();
            return this._instancedGlowParticle;
        }
        set
        {
            this._instancedGlowParticle = value;
        }
    }

    private Animator _animator;
    public Animator animator
    {
        get
        {
            Initialize();
            return this._animator;
        }
        set
        {
            this._animator = value;
        }
    }

    bool initialized = false;

    void Awake()
    {
        Initialize();
    }

    void Initialize()
    {
        if (!initialized)
        {
            animator = GetComponent<Animator>();
            if (particleHooks == null)
            {
                // When nothing was assigned in the inspector, this falls back to a
                // ParticleAnimationHooks on the same object.
                particleHooks = GetComponent<ParticleAnimationHooks>();
            }

            // The flag is set before the particles are created because the getters used just below
            // call Initialize again. Setting it any later would make those calls recurse without
            // end.
            initialized = true;

            instancedSparklesParticle = Instantiate(this.sparklesParticleSystem).GetComponent<ParticleSystem>();
            // Instantiate appends "(Clone)" to the new object's name, so the source name is copied
            // back.
            instancedSparklesParticle.gameObject.name = this.sparklesParticleSystem.name;
            instancedSparklesParticle.transform.SetParent(this.sparklesParticleParent);
            instancedSparklesParticle.transform.SetToIndentity();
            particleHooks.AddParticles(instancedSparklesParticle);

            instancedGlowParticle = Instantiate(this.glowParticleSystem).GetComponent<ParticleSystem>();
            instancedGlowParticle.gameObject.name = this.glowParticleSystem.name;
            instancedGlowParticle.transform.SetParent(this.glowParticleParent);
            instancedGlowParticle.transform.SetToIndentity();
            particleHooks.AddParticles(instancedGlowParticle);
        }
    }

    System.Action emitRewardHook;
    public void StartChestRevealAnimation(System.Action emitRewardHook)
    {
        this.emitRewardHook = emitRewardHook;
        this.animator.SetTrigger("Open");
    }

    // Animator Callbacks

    public void EmitNewReward()
    {
        this.animator.SetTrigger("Bounce");
    }

    public void EmitReward()
    {
        if (this.emitRewardHook != null)
        {
            // The hook stays stored after it is called, so each further EmitReward event calls it
            // again until StartChestRevealAnimation replaces it.
            this.emitRewardHook();
        }
    }
}
