/*
 * Builds the Unity materials that model faces refer to by slot name. GenerateMaterials first loads
 * every required asset bundle, then destroys and clears the previous materials, then caches the
 * named base materials, and finally builds one material per material_map slot. It builds each one
 * by copying a resin material, copying a base material, or making a URP Lit material from the
 * slot's colour. EnsureMaterialExists looks names up in the per-instance cache before it asks
 * AssetLoader. The finished materials live in a static dictionary, so every instance exposes the
 * same set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
///     Converts JSON material details into defined Unity materials
/// </summary>
public class MaterialGenerator
{
    /// <summary>
    /// Static, so the finished materials are shared by every instance, and each GenerateMaterials
    /// call replaces what any earlier call built.
    /// </summary>
    private static readonly Dictionary<string, Material> _materials = new Dictionary<string, Material>();

    /// <summary>
    /// Per-instance cache of loaded asset materials; a repeated name replaces the entry.
    /// </summary>
    private readonly Dictionary<string, Material> _baseMaterials = new Dictionary<string, Material>();

    public Dictionary<string, Material> Materials => _materials;

    /// <summary>
    /// The order of steps matters: bundles must be loaded before any asset lookup, and old
    /// materials are destroyed before new ones are keyed by the same slot names.
    /// </summary>
    public async Task GenerateMaterials(JsonModelConverter.JsonModel model)
    {
        foreach (var pak in model.properties.requiredPaks) await AssetLoader.LoadUnityAssetBundle(pak.assetClass, pak.assetVersion);

        // The previous run's materials are destroyed before the dictionary is cleared, because
        // clearing first would lose the references needed to destroy them.
        foreach (var material in _materials.Values) UnityEngine.Object.Destroy(material);

        _materials.Clear();

        if (model.materials != null)
            foreach (var materialName in model.materials)
            {
                var baseMaterial = await AssetLoader.GetUnityAsset<Material>(materialName);

                if (baseMaterial != null)
                {
                    _baseMaterials[materialName] = baseMaterial;
                }
                else
                {
                    Debug.Log($"Material {materialName} missing");
                }
            }

        // The Lit shader is only needed by the colour-only branch below; the resin and base
        // branches copy an existing material instead.
        var litShader = Shader.Find("Universal Render Pipeline/Lit");

        if (litShader == null)
        {
            Debug.LogError("No Lit shader");
        }

        // Slots already generated are skipped, so the first entry for a duplicate slot wins. An
        // overlapping generation may have filled the slot meanwhile; the later material replaces it.
        foreach (var mat in model.material_map)
        {
            Material material = null;

            if (!_materials.ContainsKey(mat.slot))
            {
                // A missing or empty material name falls back to a lookup by the slot name, and
                // that lookup is silent because warn is false.
                var resinMaterial = await EnsureMaterialExists(mat.resin);
                var baseMaterial = await EnsureMaterialExists(mat.material);

                if (baseMaterial == null)
                    baseMaterial = await EnsureMaterialExists(mat.slot, false);

                if (baseMaterial != null)
                {
                    if (baseMaterial.name.StartsWith("Glazing"))
                    {
                        // override known bad glazing material
                        baseMaterial = null;
                    }
                }

                // The first branch that applies wins: resin, then base, then rgb alone. Resin
                // copies drop the alpha to 1, or use white when there is no rgb, and they draw in
                // queue 3001, one place after Unity's Transparent queue of 3000.
                if (resinMaterial != null)
                {
                    material = new Material(resinMaterial);

                    if (mat.rgb != null)
                    {
                        material.color = new Color(mat.rgb.R / 255.0f, mat.rgb.G / 255.0f, mat.rgb.B / 255.0f, 1.0f);
                    }
                    else
                    {
                        material.color = new Color(1, 1, 1, 1);
                    }

                    material.renderQueue = 3001;
                }

                else if (baseMaterial != null)
                {
                    material = new Material(baseMaterial);

                    // Tint blends the slot colour toward white. For example, R=128 gives 0.502;
                    // with tint 51, t=0.2, so 0.502·0.2 + 1·0.8 ≈ 0.90. With tint 255 the colour
                    // stays at 0.502.
                    if (mat.rgb != null && mat.tint != null && mat.tint.GetValueOrDefault(0) != 0)
                    {
                        var t = mat.tint.GetValueOrDefault(0) / 255.0f;
                        material.color = new Color(Tint(mat.rgb.R / 255.0f, 1, t), Tint(mat.rgb.G / 255.0f, 1, t),
                            Tint(mat.rgb.B / 255.0f, 1, t), 1);
                    }
                }

                else if (mat.rgb != null)
                {
                    material = new Material(litShader);
                    material.color = new Color(mat.rgb.R / 255.0f, mat.rgb.G / 255.0f, mat.rgb.B / 255.0f,
                        mat.rgb.A / 255.0f);

                    // Alpha below 230 turns the Lit material into an alpha-blended transparent
                    // surface with depth writes off. For example, A=200 becomes transparent, while
                    // A=230 stays opaque even though its colour alpha is about 0.9.
                    if (mat.rgb.A < 230)
                    {
                        material.SetFloat("_Surface", 1);
                        material.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
                        material.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                        material.SetFloat("_Metallic", 1.0f);
                        material.SetFloat("_Smoothness", 1.0f);
                        material.SetInt("_ZWrite", 0);
                        material.DisableKeyword("_ALPHATEST_ON");
                        material.EnableKeyword("_ALPHABLEND_ON");
                        material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                        material.renderQueue = (int) UnityEngine.Rendering.RenderQueue.Transparent;
                    }
                }

                else
                {
                    material = null;
                }

                // The material is named and keyed by slot, and that key is what faces later look
                // up through their texture field.
                if (material != null)
                {
                    material.name = mat.slot;

                    _materials[mat.slot] = material;
                }
            }
        }
    }

    /// <summary>
    /// Returns null for a null or empty name. Otherwise it returns the cached material, or loads it
    /// and caches the result. A missing material that is logged (warn true) is not cached, so it is
    /// asked for again next time. A missing material found with warn false is cached as null, and
    /// later lookups of that name return null without reloading.
    /// </summary>
    private async Task<Material> EnsureMaterialExists(string material, bool warn = true)
    {
        if (!String.IsNullOrEmpty(material))
        {
            if (_baseMaterials.ContainsKey(material))
            {
                return _baseMaterials[material];
            }

            var baseMaterial = await AssetLoader.GetUnityAsset<Material>(material);

            if (warn && baseMaterial == null)
            {
                Debug.Log($"Material {material} missing");
            }
            else
            {
                _baseMaterials.Add(material, baseMaterial);
            }
            return baseMaterial;
        }

        return null;
    }

    /// <summary>
    /// Linear blend from b to a: t=1 gives a and t=0 gives b. For example, a=0.4, b=1 and t=0.5
    /// give 0.7.
    /// </summary>
    private float Tint(float a, float b, float t)
    {
        return a * t + b * (1.0f - t);
    }
}
