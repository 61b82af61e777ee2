/*
 * Groups several gather-node UI components under one minimap icon placed at their averaged
 * horizontal position. AddGatherNodeToCluster adds a node, copies that node's icon settings onto
 * the cluster, moves the cluster to the members' mean x and z, and rebuilds the icon through
 * RefreshMinimapIcons. RemoveFromList drops a node and, once none remain, destroys both the icon
 * and the cluster object. The icon is a separate quad parented under the level's minimap root that
 * follows this transform through a BoneTracker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public class GatherNodeClusterMinimapIcon : MonoBehaviour
    {
        public BuildingEntityType LinkedEntityType;
        public List<DummyUIComponent> GatherNodeUIElements = new List<DummyUIComponent>();
        
        /// <summary>
        /// Used directly as the quad scale, or as a percentage of the terrain's larger side when
        /// bMinimapIconSizeIsConstant is set.
        /// </summary>
        private Vector3 vMinimapIconSize = new Vector3(5.0f, 5.0f, 5.0f);
        private bool bMinimapIconSizeIsConstant;
        private Color cIconColourOverride = Color.white;
        private Texture2D oMinimapTexOverride;
        /// <summary>
        /// Holds the icon built by the latest RefreshMinimapIcons so the next refresh or the last
        /// removal can destroy it.
        /// </summary>
        private BoneTracker _minimapIcon;
        
        protected BoneTracker oMinimapIcon {
            get
            {
                return _minimapIcon;
            }
            set
            {
                _minimapIcon = value;
            }
        }

        public void RemoveFromList(DummyUIComponent node)
        {
            GatherNodeUIElements.Remove(node);
            // The count check runs even when the node was not in the list, so the cluster is only
            // torn down once it is empty.
            if (GatherNodeUIElements.Count <= 0)
            {
                if (oMinimapIcon != null)
                {
                    Destroy(oMinimapIcon.gameObject);
                }
                Destroy(this.gameObject);
            }
        }

        public void AddGatherNodeToCluster(DummyUIComponent node)
        {
            // Each added node overwrites the icon settings, so the cluster takes the appearance of
            // the most recently added node.
            vMinimapIconSize = node.vMinimapIconSize;
            bMinimapIconSizeIsConstant = node.bMinimapIconSizeIsConstant;
            oMinimapTexOverride = node.oMinimapTexOverride;
            cIconColourOverride = node.cIconColourOverride;
            LinkedEntityType = node.DummyBuildingEntityType;
            
            GatherNodeUIElements.Add(node);

            Vector3 newPos = Vector3.zero;

            // Averages x and z over every member; for nodes at x 0 and x 10 the cluster sits at x
            // 5, and y stays 0.
            foreach (var ele in GatherNodeUIElements)
            {
                newPos.x += ele.transform.position.x;
                newPos.z += ele.transform.position.z;
            }

            newPos.x = newPos.x / GatherNodeUIElements.Count;
            newPos.z = newPos.z / GatherNodeUIElements.Count;

            this.transform.position = newPos;
            
            RefreshMinimapIcons();
        }

        /// <summary>
        /// Needs at least one member, because the icon height reads the first element's layer
        /// offset.
        /// </summary>
        public void RefreshMinimapIcons()
        {
            // Replaces any earlier icon so a refresh never leaves a stale quad behind.
            if (oMinimapIcon != null)
            {
                Destroy(oMinimapIcon.gameObject);
            }
                
            Vector3 vMiniMapPos = transform.position;
            vMiniMapPos.y = WarpartyPlayer.Local.oRenderingManager.fActualMinimapIconHeight + GatherNodeUIElements[0].LinkedEntity.UIComponent.minimapLayerOffset;
            
            GameObject _miniMapQuad = (GameObject)UnityEngine.Object.Instantiate(Data.LocalGameSettings.oMinimapQuad, vMiniMapPos, Data.LocalGameSettings.oMinimapQuad.transform.rotation);
            _miniMapQuad.name = "minimapIcon";
            _miniMapQuad.transform.SetParent(LevelGameState.Instance.MiniMapQuadParent.transform);

            if (bMinimapIconSizeIsConstant)
            {
                // On a 1000 by 800 terrain a size of 5 gives 5 / 100 * 1000 = 50 per axis, so the
                // icon keeps a fixed share of the map.
                _miniMapQuad.transform.localScale = (vMinimapIconSize / 100.0f) * Mathf.Max(LevelGameState.Instance.oTerrain.terrainData.size.x,LevelGameState.Instance.oTerrain.terrainData.size.z);
            }
            else
            {
                _miniMapQuad.transform.localScale = vMinimapIconSize;
            }

            // Each refresh creates a fresh material carrying this cluster's texture and tint.
            Material oMaterial = new Material(Data.LocalGameSettings.oMinimapIconShader);
            oMaterial.SetTexture("_MainTex", oMinimapTexOverride != null ? oMinimapTexOverride : Data.LocalGameSettings.oDefaultMinimapIconTex);
            oMaterial.SetColor("_TeamColor", cIconColourOverride);
            
            oMinimapIcon = _miniMapQuad.AddComponent<BoneTracker>();
            oMinimapIcon.oRenderer.material = oMaterial;
            oMinimapIcon.oTransformTracker = transform;
            // The offset is the icon's height above the cluster, so the tracker keeps the quad at
            // minimap height while it follows the cluster horizontally.
            oMinimapIcon.oOffset = new Vector3(0.0f, _miniMapQuad.transform.position.y - transform.position.y, 0.0f);
            oMinimapIcon.oRenderer.enabled = true;
        }

    }
