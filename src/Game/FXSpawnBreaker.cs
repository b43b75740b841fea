using System.Collections.Generic;
using UnityEngine;
using Util;

namespace Game
{
    /// <summary>
    /// Break effect of a stacked block (blocker, mold, barrier): while it plays, the pieces in
    /// shakeBase shake together around originalPosition (the bottom piece's resting place), and
    /// they are put back at rest when it ends.
    /// </summary>
    public class FXSpawnBreaker : SpawnableFX
    {
        public float shakeAmplitude = 0.08f;

        [HideInInspector]
        public Vector3 originalPosition;
        [HideInInspector]
        public List<PooledObject> shakeBase;

        private List<PooledObject> shakenPieces;
        private List<Vector3> pieceOffsets;

        public void SetColor(int index, Color color)
        {
            FXSpawnController spawnController = GetComponent<FXSpawnController>();
            if (spawnController != null)
            {
                spawnController.SetColor(index, color);
            }
        }

        public override void Init()
        {
            base.Init();
            shakeBase = null;
            shakenPieces = null;
        }

        protected override void Update()
        {
            base.Update();

            if (shakeBase == null || shakeBase.Count == 0)
            {
                return;
            }

            if (shakenPieces == null)
            {
                // Offsets are taken from the bottom piece, so a piece already shaken by another
                // break still ends at its resting place.
                shakenPieces = new List<PooledObject>(shakeBase);
                pieceOffsets = new List<Vector3>();
                foreach (PooledObject piece in shakenPieces)
                {
                    pieceOffsets.Add(piece.transform.localPosition - shakenPieces[0].transform.localPosition);
                }
            }

            Vector3 shake = new Vector3(Random.Range(-shakeAmplitude, shakeAmplitude), Random.Range(-shakeAmplitude, shakeAmplitude), 0.0f);
            PlacePieces(shake);
        }

        protected override void OnEnd()
        {
            if (shakenPieces != null)
            {
                PlacePieces(Vector3.zero);
            }
            shakenPieces = null;
            shakeBase = null;
        }

        private void PlacePieces(Vector3 shake)
        {
            for (int i = 0; i < shakenPieces.Count; i++)
            {
                shakenPieces[i].transform.localPosition = originalPosition + pieceOffsets[i] + shake;
            }
        }
    }
}
