/*
 * Plays a pooled spawn-capsule effect. OnActivate rewinds the open animation, restores the
 * fragments, starts the drop sound and registers for camera render callbacks. Open plays the
 * impact and twist sounds, opens the capsule, spawns the drop effect and starts DelayedDeactivate.
 * That coroutine throws the fragments with random impulses after explosionDelay, shrinks them over
 * explosionTime and returns the effect to its recycler. Before each controller's camera renders,
 * the fragments get the AI, teammate or enemy texture for that viewer. OnDeactivate stops the
 * coroutine and unregisters the listener.
 */
using static Game.TankPlayer;
using UnityEngine;

namespace Game
{

	public class TankSpawnCapsuleEffect : Effect, ITankPlayerControllerCameraListener
	{
		[Header("Basic Settings")]
		public Animation	openAnimation;
		public GameObject[]	frags;
		public Transform	tankPlaceholder;

		public ParticleSystemEffect	dropEffect;

		public float	explosionDelay;
		public float	explosionTime;
		
		public Texture	teammateTexture;
		public Texture	enemyTexture;
		public Texture	aiTexture;

		public TankPlayerReference	player { get; set; }
		
		[Header("Explosion Settings")]
		public float	minForce;
		public float	maxForce;
		public float	minTorque;
		public float	maxTorque;
		public float	minUpwardsForce;
		public float	maxUpwardsForce;
		
		[Header("Audio Settings")]
		public AudioSource	dropSound;
		public AudioSource	impactSound;
		public AudioSource	twistSound;
		public AudioSource	popSound;
		public float		twistSoundDelay;
		
		protected FragInfo[]						_fragInfo;
		protected System.Collections.Generic.LinkedListNode<ITankPlayerControllerCameraListener>	_node;
		protected MaterialPropertyBlock				_propertyBlock;
		
		System.Collections.Generic.LinkedListNode<ITankPlayerControllerCameraListener>
		ITankPlayerControllerCameraListener.node	{ get { return _node; } }
		
		protected override void		Awake()
		{
			base.Awake();
			
			_fragInfo = new FragInfo[frags.Length];
			
			for (int i = 0; i < _fragInfo.Length; ++i)
				_fragInfo[i] = new TankSpawnCapsuleEffect.FragInfo(frags[i]);

			// Created once and reused, so the same node is added and removed on every activation.
			_node	= new System.Collections.Generic.LinkedListNode<ITankPlayerControllerCameraListener>((ITankPlayerControllerCameraListener)this);
			_propertyBlock	= new MaterialPropertyBlock();
		}
		
		public override void		OnActivate()
		{
			base.OnActivate();
			
			// Rewinds the clip, samples the first pose and stops, so the capsule shows closed
			// until Open plays it.
			openAnimation[openAnimation.clip.name].time = 0.0f;
			
			openAnimation.Sample();
			openAnimation.Stop();
			
			for (int i = 0; i < _fragInfo.Length; ++i)
				_fragInfo[i].Reset();
			
			if (dropSound != null)
			{
				dropSound.Stop();
				dropSound.Play();
			}
			
			if (impactSound != null)
				impactSound.Stop();
			
			if (twistSound != null)
				twistSound.Stop();
			
			if (popSound != null)
				popSound.Stop();

			TankPlayerController.AddCameraListener(this);
		}
		
		public override void		OnDeactivate()
		{
			base.OnDeactivate();

			// Stops a pending DelayedDeactivate so a recycled capsule does not explode or
			// deactivate itself again.
			StopAllCoroutines();
			
			TankPlayerController.RemoveCameraListener(this);
		}
		
		public void		Open()
		{
			if (dropSound != null)
				dropSound.Stop();
			
			if (impactSound != null)
				impactSound.Play();
			
			if (twistSound != null)
				twistSound.PlayDelayed(twistSoundDelay);
			
			openAnimation.Play();
			
			EffectsManager.instance.CreateEffect(EffectsManager.instance.GetEffectId(dropEffect), transform.position);
			
			StartCoroutine(DelayedDeactivate());
		}
		
		void	ITankPlayerControllerCameraListener.OnPlayerControllerBeginRender(TankPlayerController controller)
		{
			// A null player reference means an AI capsule; otherwise the texture depends on
			// whether the viewing controller's player is on the same team. Since this runs before
			// each render, each viewer sees its own colouring.
			if (player.isNullReference)
				_propertyBlock.SetTexture("_MainTex", aiTexture);
			else if (controller.player.team == player.team)
				_propertyBlock.SetTexture("_MainTex", teammateTexture);
			else
				_propertyBlock.SetTexture("_MainTex", enemyTexture);
			
			for (int i = 0; i < _fragInfo.Length; ++i)
				_fragInfo[i].renderer.SetPropertyBlock(_propertyBlock);
		}
		
		protected System.Collections.IEnumerator	DelayedDeactivate()
		{
			float	elapsedTime;
			
			yield return new WaitForSeconds(explosionDelay);
			
			if (popSound != null)
				popSound.Play();
			
			for (int i = 0; i < _fragInfo.Length; ++i)
				_fragInfo[i].Explode(Random.Range(minForce, maxForce), Random.Range(minTorque, maxTorque), Random.Range(minUpwardsForce, maxUpwardsForce));
			
			elapsedTime	= 0.0f;
			
			while (elapsedTime < explosionTime)
			{
				float	t;
				
				// t runs from 0 toward 1 but never reaches it inside the loop; an explosionTime of
				// 0 skips the loop, so there is no division by zero.
				t	= elapsedTime / explosionTime;
				
				for (int i = 0; i < _fragInfo.Length; ++i)
					_fragInfo[i].Update(t);
				
				elapsedTime	+= Time.deltaTime;
				
				yield return 0;
			}
			
			recycler.DeactivateObject(this);
		}
		
		protected class FragInfo
		{
			public Rigidbody		rigidbody { get; protected set; }
			public Transform		transform { get; protected set; }
			public Vector3			defaultPosition { get; protected set; }
			public Quaternion		defaultRotation { get; protected set; }
			public MeshRenderer		renderer { get; protected set; }
			public Vector3			defaultScale { get; protected set; }

			public	FragInfo(GameObject frag)
			{
				rigidbody		= frag.GetComponent<Rigidbody>();
				transform		= frag.transform;
				renderer		= frag.GetComponent<MeshRenderer>();
				defaultPosition	= transform.localPosition;
				defaultRotation	= transform.localRotation;
				defaultScale	= transform.localScale;
			}

			public void	Explode(float force, float torque, float upwardsModifier)
			{
				Vector3	direction;
				
				rigidbody.isKinematic	= false;

				direction	= Random.onUnitSphere;
				// z is forced to zero or below so the random push never has positive z, matching
				// the Vector3.back lift added next.
				direction.z	= -Mathf.Abs(direction.z);

				rigidbody.AddForce(direction * force + Vector3.back * upwardsModifier, ForceMode.Impulse);
				rigidbody.AddTorque(Random.onUnitSphere * torque, ForceMode.Impulse);
			}
			
			public void	Update(float t)
			{
				// Shrinks linearly; t = 0.5 gives half the default scale.
				transform.localScale	= Vector3.Lerp(defaultScale, Vector3.zero, t);
			}

			public void	Reset()
			{
				// Made kinematic again so physics stops moving the fragment before its pose is
				// restored.
				rigidbody.isKinematic		= true;
				transform.localPosition		= defaultPosition;
				transform.localRotation		= defaultRotation;
				transform.localScale		= defaultScale;
			}
		}
	}
}
