// Stand-in for the VRoid SDK examples: the character model list, shown as a console question.
using System;
using System.Collections.Generic;
using System.Linq;
using Pixiv.VroidSdk.Api.DataModel;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VRoidSDK.Examples.Core.View
{
    public static class CharacterModelsView
    {
        // The answer is a model's number or id; an empty line (or no model) closes the list with null.
        public static void Show(List<CharacterModel> models, Action<CharacterModel> onSelect)
        {
            if (models.Count == 0)
            {
                Debug.LogWarning("VRoid Hub: no .vrm character models (the folder VROID_HUB_DIR names)");
                onSelect(null);
                return;
            }
            var list = string.Join("\n", models.Select((m, i) => "  " + (i + 1) + ") " + m.character.name));
            ConsoleScreen.Ask("VRoid Hub character models:\n" + list + "\nType a number to download, or an empty line to close", answer =>
            {
                if (string.IsNullOrEmpty(answer))
                {
                    onSelect(null);
                    return;
                }
                var model = int.TryParse(answer, out var n) && n >= 1 && n <= models.Count
                    ? models[n - 1]
                    : models.FirstOrDefault(m => m.id == answer);
                if (model == null)
                    Debug.LogWarning("VRoid Hub: no character model " + answer);
                onSelect(model);
            });
        }
    }
}
