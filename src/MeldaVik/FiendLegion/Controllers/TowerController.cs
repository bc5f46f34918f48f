/*
 * Drives a tower's scene object. It hands its control area to the tower unit, scales the hero
 * model by experience level, and turns the hero each frame toward a face target on the horizontal
 * plane. It also gives the highlight particles the tower mesh and plays a side-specific summon
 * effect. SetFaceTarget must be called before the first Update, since Update reads faceTarget.
 */
using MeldaVik.AssetManagement;
using MeldaVik.Effects;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.Skill;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.Utility;
using UnityEngine;
using Effect = MeldaVik.Effects.Effect;


namespace MeldaVik.FiendLegion.Controllers
{
    public class TowerController : UnitController
    {
        GameObject faceTarget;
        public GameObject _soulGen;
        public OperationAreaBase controlArea;
        public MeshFilter towerMesh;
        public MeshRenderer towerMeshRenderer;
        public Transform hero;

        [Header ("Hero Growth")]
        public PlayerExp xp;
        public byte controlRange = 2;
        [Tooltip("Defines roughly how many levels until maximum size.")]
        public int growthThreshold = 200;
        public float minSize = 0.85f;
        public float maxSize = 1.05f;

        public override void SetUnit(UnitBase unit)
        {
            base.SetUnit(unit);
            // The unit must be a TowerUnit; otherwise the as cast yields null and the next call
            // throws.
            var towerUnit = unit as TowerUnit;
            towerUnit.SetControlArea(controlArea, controlRange);
        }

        public void SetFaceTarget(GameObject go)
        {
            faceTarget = go;
        }

        public void SetGrowth(uint heroXP)
        {
            // Scale rises from minSize toward maxSize as the level grows. With 0.85, 1.05 and a
            // threshold of 200, level 1 gives 0.85, level 10 gives 0.85 + (20 - 0.2) / 300 ≈
            // 0.916, and level 30 gives ≈ 1.01. The scale is reset to one first, so repeated calls
            // don't compound.
            int curLvl = xp.GetLevelFromTotalExp(heroXP);
            float diff = maxSize - minSize;
            float lvl = Mathf.Pow(curLvl, 2);
            hero.localScale = Vector3.one;
            hero.localScale *= minSize + (((diff) * lvl - diff) / (lvl + growthThreshold));
        }

        protected override void Update()
        {
            base.Update();
            // The target's height is replaced by the animator's, so the hero turns only about the
            // vertical axis.
            hero.transform.LookAt(new Vector3(faceTarget.transform.position.x, animator.transform.position.y, faceTarget.transform.position.z));
        }

        public void UpdateHighlights()
        {
            ParticleSystemRenderer render = efxHover.GetComponent<ParticleSystemRenderer>();
            // Gives the hover particles the tower's mesh shape; the attack highlight, if present,
            // gets the same mesh.
            render.mesh = towerMesh.mesh;

            // Special highlight will only appear if there are targets present
            if (attackHighlight)
            {
                render = attackHighlight.GetComponent<ParticleSystemRenderer>();
                render.mesh = towerMesh.mesh;
            }
        }

        public void Rotate(Vector3 angle)
        {
            hero.Rotate(angle);
        }

        public void Summon(Cell cell)
        {
            _soulGen.SetActive(true);
            // The effect travels from the unit toward a point half a unit above the cell. The blue
            // effect plays for the local player's towers and the red one otherwise, and the
            // generator object is switched off again after 0.5 s.
            MovementInfo movementInfo = new MovementInfo(_unit.Position, cell.Position + Vector3.up * 0.5f, transform.rotation);
            if (_unit.IsMine)
                FXManager.Instance.AddEffectToPlay(TowerUnit.TowerConfig.BlueSummonSkillEffect, _unit.UnitGameObject, false, movementInfo);
            else
                FXManager.Instance.AddEffectToPlay(TowerUnit.TowerConfig.RedSummonSkillEffect, _unit.UnitGameObject, false, movementInfo);
            TimeManager.Instance.RegisterTimer(0.5f, () => _soulGen.SetActive(false));
        }

        /// <summary>
        /// Both highlight overrides are empty, so highlight calls have no effect on towers.
        /// </summary>
        public override void HighlightOff()
        {
        }

        public override void HighlightOn(HighlightType type)
        {
        }
    }
}
