/*
 * Awaits TriLibCoreModelLoader.LoadModel for filePath when the component starts; Update does
 * nothing.
 */
using System;
using Content.Scritps.Model;
using UnityEngine;

public class TestTrilibAsyncLoader : MonoBehaviour
{
    public string filePath = "";
    private async void Start()
    {
        await TriLibCoreModelLoader.LoadModel(filePath, null);
    }

    void Update()
    {
    }
}
