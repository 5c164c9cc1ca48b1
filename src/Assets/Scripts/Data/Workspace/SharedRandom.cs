/*
 * An asset whose System.Random is created on first access and then reused by all code reading rng
 * from this asset.
 */
using System;
using UnityEngine;
using Random = System.Random;

[CreateAssetMenu]
public class SharedRandom : ScriptableObject
{
    private Random _rng;

    public Random rng
    {
        get
        {
            if (_rng == null)
            {
                _rng = new Random();
            }

            return _rng;
        }
    }
}
