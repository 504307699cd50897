/*
 * Awaits VRMFileLoader.ImportRuntime for filePath when the component starts; Update does nothing.
 */
using System;
using Content.Scritps.Model;
using UnityEngine;

public class TestAsyncLoader : MonoBehaviour
{
    public string filePath = "";
    private async void Start()
    {
        await VRMFileLoader.ImportRuntime(filePath, null, true);
    }

    void Update()
    {
    }
}
