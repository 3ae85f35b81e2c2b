using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scenarios a round can draw its camera rooms from. Only entries with a base name and a
/// prefab take part in the draw.
/// </summary>
public class CameraScenarioCatalog : MonoBehaviour
{
    [Header("Cenarios disponiveis")]
    [SerializeField]
    private List<Entry> entries = new List<Entry>();

    /// <summary>
    /// Picks uniformly among the valid entries; with none, logs an error and returns false.
    /// </summary>
    public bool TryGetRandomValidEntry(out Entry entry)
    {
        List<Entry> validEntries = new List<Entry>();

        for (int i = 0; i < entries.Count; i++)
        {
            if (!string.IsNullOrWhiteSpace(entries[i].baseRoomName) && entries[i].scenarioPrefab != null)
                validEntries.Add(entries[i]);
        }

        if (validEntries.Count == 0)
        {
            entry = null;
            Debug.LogError("CameraScenarioCatalog nao possui nenhuma entrada valida (nome e prefab).", this);
            return false;
        }

        entry = validEntries[UnityEngine.Random.Range(0, validEntries.Count)];
        return true;
    }

    [Serializable]
    public class Entry
    {
        // Nome exibido no mapa; as cameras recebem este nome seguido de um numero
        public string baseRoomName;
        public CameraScenarioView scenarioPrefab;

        public string GetTrimmedBaseRoomName()
        {
            return baseRoomName.Trim();
        }
    }
}
