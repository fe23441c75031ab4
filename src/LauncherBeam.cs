/*
 * Keeps one beam object under the muzzle and shows it for as long as the owning cluster holds
 * Space, rather than firing separate projectiles. Start creates and hides the beam, and Update
 * switches it and the firing animation only when the key state changes.
 */
using UnityEngine;

public class LauncherBeam : Unit
{
    public Beam beamPrefab;
    private Transform muzzle;
    private Beam beam;
    private bool fire;


    #region Unit implementation

    public override UnitType GetUnitType()
    {
        return UnitType.Launcher;
    }

    #endregion


    protected override void Start()
    {
        base.Start();

        muzzle = transform.FindChild ("Muzzle0");

        beam = Instantiate(beamPrefab) as Beam;
        beam.transform.parent = muzzle;
        beam.transform.localPosition = Vector3.zero;
        beam.transform.localRotation = Quaternion.identity;
        beam.Origin = this;
        beam.gameObject.SetActive(false);
    }

    protected override void Update()
    {
        base.Update();

        if (cluster == null)
            return;

        bool fireOld = fire;
        // Comparing with the previous frame's value means the beam and the triggers change only on
        // press and release.
        fire = cluster.keys[KeyCode.Space];

        if (fireOld != fire)
        {
            beam.gameObject.SetActive(fire);

            if (fire)
                animator.SetTrigger("StartFiring");
            else
                animator.SetTrigger("StopFiring");
        }
    }


    public override bool HasWeapons()
    {
        return true;
    }
}
