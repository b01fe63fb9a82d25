/*
 * Recolours an item's renderers separately for each viewing player controller. While active, the
 * node is registered as a camera listener. Before each controller renders, it sets a teammate or
 * enemy colour and an outline depth test, depending on whether the item's owner and the
 * controller's player share a team.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Game
{
    public abstract class SetTeamMaterial<T, U> : TankSpawnedItemNode<T, U>, ITankPlayerControllerCameraListener where T : TankSpawnedItem<T, U> where U : ITankSpawnedItemEventListener
    {
        public MeshRenderer[] renderers;

        protected LinkedListNode<ITankPlayerControllerCameraListener> _cameraListenerNode;
        protected Material[] _materials;

        LinkedListNode<ITankPlayerControllerCameraListener> ITankPlayerControllerCameraListener.node { get { return _cameraListenerNode; } }

        protected override void Awake()
        {
            base.Awake();

            // In Unity, reading material gives each renderer its own instance, so the colour
            // changes affect only this item. Null renderers leave null slots, which are skipped
            // later.
            _materials = new Material[renderers.Length];

            for (int i = 0; i < renderers.Length; ++i)
            {
                if (renderers[i] != null)
                    _materials[i] = renderers[i].material;
            }

            // One node is created here and reused for every add and remove; the listener interface
            // exposes it through node.
            _cameraListenerNode = new LinkedListNode<ITankPlayerControllerCameraListener>(this);
        }

        public override void OnActivate()
        {
            base.OnActivate();

            TankPlayerController.AddCameraListener(this);
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            TankPlayerController.RemoveCameraListener(this);
        }

        void ITankPlayerControllerCameraListener.OnPlayerControllerBeginRender(TankPlayerController controller)
        {
            var projectilePlayerTeam = _tankSpawnedItem.player.team;
            var controllerPlayerTeam = controller.player.team;
            Color color;
            CompareFunction zTest;

            // Both teams must be non-null references to match, so two players without a team count
            // as enemies. Teammates get ZTest Always on the outline, so it passes the depth test
            // whatever is in front of it. Enemies use LessEqual.
            if ((projectilePlayerTeam.isNullReference == false && controllerPlayerTeam.isNullReference == false) && projectilePlayerTeam == controllerPlayerTeam)
            {
                color = TankPlayerTeam.teammateColor;
                zTest = CompareFunction.Always;
            }
            else
            {
                color = TankPlayerTeam.enemyColor;
                zTest = CompareFunction.LessEqual;
            }

            for (int i = 0; i < _materials.Length; ++i)
            {
                if (_materials[i] != null)
                {
                    _materials[i].SetColor("_Color", color);
                    // The enum is cast to float because the value is set as a float shader
                    // property.
                    _materials[i].SetFloat("_OutlineZTest", (float)zTest);
                }
            }
        }
    }
}
