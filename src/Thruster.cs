/*
 * Pushes the owning cluster's rigidbody while any key bound to this thruster is held. OnAttach
 * picks the bound keys from the cluster direction and the side the anchor cell sits on. Update
 * reads those keys each frame and switches particle emission, the trail and the wing animation.
 * FixedUpdate applies the force at the thruster's position, and ConfigureFromLevel raises force
 * and mass with Level.
 */
using UnityEngine;
using System.Collections.Generic;

public class Thruster : Unit
{
    public Transform effectPosition;
    public GameObject thrusterEffectPrefab;

    public float baseForce = 20;
    public float incrementalForce = 5;
    
    private float force;
    private bool fire;
    /// <summary>
    /// Filled by OnAttach; with no binds the thruster never fires.
    /// </summary>
    private List<KeyCode> binds = new List<KeyCode>();

    private ParticleSystem[] particleSystems;
    private TrailRenderer trailRenderer;


    public override UnitType GetUnitType()
    {
        return UnitType.Thruster;
    }


    protected override void Awake()
    {
        base.Awake();

        // Spawns the effect prefab under effectPosition before collecting its particle systems,
        // and all of them start with emission off.
        GameObject newChild = Instantiate(thrusterEffectPrefab) as GameObject;
        newChild.transform.parent = effectPosition;
        newChild.transform.localPosition = Vector3.zero;
        newChild.transform.localRotation = Quaternion.identity;

        particleSystems = effectPosition.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particle in particleSystems)
            particle.enableEmission = false;

        trailRenderer = effectPosition.GetComponentInChildren<TrailRenderer>();
    }

    protected override void Update()
    {
        base.Update();

        if (cluster == null)
            return;

        bool fireOld = fire;
        fire = false;
        // Any one bound key is enough to fire.
        foreach (KeyCode key in binds)
            if (cluster.keys[key])
                fire = true;

        if (fire)
        {
            Vector2 start = transform.position;
            Vector2 end = transform.TransformPoint(new Vector3(0, 1, 0));
            Debug.DrawLine(start, end, Color.yellow);
        }

        if (fireOld != fire)
        {
            if (fire)
            {
                // Clears a pending opposite trigger so that only the latest wing state is queued.
                animator.ResetTrigger("CloseWings");
                animator.SetTrigger("OpenWings");
            }
            else
            {
                animator.ResetTrigger("OpenWings");
                animator.SetTrigger("CloseWings");
            }
        }

        foreach (ParticleSystem particle in particleSystems)
            particle.enableEmission = fire;

        if (trailRenderer)
            trailRenderer.enabled = fire;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (fire)
        {
            if (cluster != null)
            {
                Rigidbody2D body = cluster.rigidbody2D;

                Vector2 origin = transform.position;
                // Pushes against the thruster's up axis at its own position, so a thruster away
                // from the centre of mass also turns the cluster.
                Vector2 direction = new Vector2(-transform.up.x, -transform.up.y);
                direction *= force;

                body.AddForceAtPosition(direction, origin);
            }
        }
    }


    #region Unit implementation

    protected override void OnAttach()
    {
        // The anchor's grid offset picks the side key. With clusterDirection up and anchor.x below
        // zero, the binds are S and A; at x zero only the main key is bound. Any direction other
        // than the four listed leaves binds empty.
        IntVector2 anchor = gridPoints[anchorX, 0];

        binds.Clear();

        if (clusterDirection == IntVector2.up)
        {
            binds.Add(KeyCode.S);

            if (anchor.x < 0)
                binds.Add(KeyCode.A);
            else if (anchor.x > 0)
                binds.Add(KeyCode.D);
        }
        else if (clusterDirection == IntVector2.down)
        {
            binds.Add(KeyCode.W);

            if (anchor.x < 0)
                binds.Add(KeyCode.D);
            else if (anchor.x > 0)
                binds.Add(KeyCode.A);
        }
        else if (clusterDirection == IntVector2.right)
        {
            binds.Add(KeyCode.Q);

            if (anchor.y < 0)
                binds.Add(KeyCode.D);
            else if (anchor.y > 0)
                binds.Add(KeyCode.A);
        }
        else if (clusterDirection == IntVector2.left)
        {
            binds.Add(KeyCode.E);

            if (anchor.y < 0)
                binds.Add(KeyCode.A);
            else if (anchor.y > 0)
                binds.Add(KeyCode.D);
        }
    }


    protected override void ConfigureFromLevel()
    {
        base.ConfigureFromLevel();

        // Example: baseForce 20, incrementalForce 5 and Level 2 give a force of 30 and a mass of
        // 3.
        force = baseForce + Level * incrementalForce;
        mass = Level + 1;
    }

    public override string GetDescription()
    {
        return base.GetDescription() + "\nForce " + force;
    }

    #endregion
}
