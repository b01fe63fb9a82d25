/*
 * Temporarily replaces the shared material of a set of renderers with one swap material for a
 * fixed duration, then restores each renderer's remembered material. Awake wraps each
 * inspector-assigned renderer in a MaterialSwapRenderer that records its current shared material.
 * Swap runs a coroutine that applies the swap material, waits and restores. Awake must run before
 * AddRenderer, RemoveRenderer, SampleDefaultMaterials or SetMaterialPropertyBlock, since they use
 * the list it creates.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class MaterialSwap : MonoBehaviour
{
    [Header("Swap Settings")]
    public Material swapMaterial;
    public float swapDuration;

    [Space(), Header("Renderer Settings")]
    public Renderer[] renderers;

    protected List<MaterialSwapRenderer> _swapRenderers;
    /// <summary>
    /// Created once in Awake from swapDuration, so later changes to swapDuration do not change the
    /// wait.
    /// </summary>
    protected WaitForSeconds _swapWait;

    protected void Awake()
    {
        // Create the list
        _swapRenderers = new List<MaterialSwapRenderer>(renderers.Length + 10);
        for (int i = 0; i < renderers.Length; i++)
            _swapRenderers.Add(new MaterialSwapRenderer(renderers[i]));
        // Create wait
        _swapWait = new WaitForSeconds(swapDuration);
    }

    public void Swap()
    {
        if (!gameObject.activeSelf)
            return;

        // Stops a swap already in progress, so a repeated call restarts the full duration instead
        // of overlapping. The remembered materials are untouched, so the final restore still uses
        // them.
        StopAllCoroutines();
        StartCoroutine(DoSwap());
    }

    public void ResetToDefaultMaterial()
    {
        // Cancels a running swap first, so the coroutine cannot later restore or reapply materials
        // on its own.
        StopAllCoroutines();
        if (_swapRenderers == null)
            return;

        for (int i = 0; i < _swapRenderers.Count; i++)
            _swapRenderers[i].ResetDefaultMaterial();
    }

    public void AddRenderer(Renderer renderer)
    {
        _swapRenderers.Add(new MaterialSwapRenderer(renderer));
    }

    public void RemoveRenderer(Renderer renderer)
    {
        for (int i = 0; i < _swapRenderers.Count; i++)
        {
            if (_swapRenderers[i].renderer == renderer)
            {
                _swapRenderers.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Backup the default material of all of the renderers, useful if material has dynamically been changed
    /// </summary>
    public void SampleDefaultMaterials()
    {
        // Rebuilding each struct re-reads the renderer's current sharedMaterial, so calling this
        // during a swap would record the swap material as the default.
        for (int i = 0; i < _swapRenderers.Count; i++)
            _swapRenderers[i] = new MaterialSwapRenderer(_swapRenderers[i].renderer);
    }

    public void SetMaterialPropertyBlock(MaterialPropertyBlock properties)
    {
        for (int i = 0; i < _swapRenderers.Count; i++)
            _swapRenderers[i].renderer.SetPropertyBlock(properties);
    }

    protected IEnumerator DoSwap()
    {
        // Set all renderers to the swap materials
        for (int i = 0; i < _swapRenderers.Count; i++)
        {
            if (_swapRenderers[i].renderer != null)
                _swapRenderers[i].renderer.sharedMaterial = swapMaterial;
        }
        yield return _swapWait;
        // Reset back to the original mats
        for (int i = 0; i < _swapRenderers.Count; i++)
        {
            if (_swapRenderers[i].renderer != null)
                _swapRenderers[i].ResetDefaultMaterial();
        }
    }

    /// <summary>
    /// A value type, so a changed entry must be written back into the list by assignment, as
    /// SampleDefaultMaterials does.
    /// </summary>
    protected struct MaterialSwapRenderer
    {
        public Renderer renderer;
        public Material material;

        public MaterialSwapRenderer(Renderer renderer)
        {
            this.renderer = renderer;
            // Check for the renderer being null
            if (renderer == null)
            {
                material = null;
                return;
            }
            // Get the first material from the sharedMaterials array
            material = renderer.sharedMaterial;
        }

        public void ResetDefaultMaterial()
        {
            if (renderer == null)
                return;
            renderer.sharedMaterial = material;
        }
    }
}
