/*
 * Carries one board action as plain ids. It turns a unit's action and cells into indexes when
 * built, and GetAction and GetParts turn them back into objects on the receiving side.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

// A board action: who acts (user and character id), on which cells (part ids, -1 for none) and with which action
// (index in basicActions or actions). kind: 0 walk, 1 walk and attack, 2 skill.
public class CharacterActionMessage : MessageBase
{
    public int senderId;
    public string userId = string.Empty;
    public int characterId;
    public int[] partIds = new int[0];
    public bool basicAction;
    public int actionIndex = -1;
    public bool passTurn;
    public bool dontClean;
    public int kind;

    public CharacterActionMessage() { }

    public CharacterActionMessage(CharacterBehaviour character, List<HexagonTablePart> parts, CharacterActions action, bool passTurn, bool dontClean, int kind)
    {
        userId = character.userId;
        characterId = character.characterId;
        partIds = new int[parts.Count];
        for (int i = 0; i < parts.Count; i++)
        {
            // A null cell is sent as -1, and GetParts turns it back into null, keeping every
            // position in place.
            partIds[i] = parts[i] == null ? -1 : parts[i].id;
        }
        // The action is looked up in basicActions first and then in actions. An action found in
        // neither leaves actionIndex at -1, and GetAction answers that with null.
        actionIndex = character.basicActions.IndexOf(action);
        basicAction = actionIndex >= 0;
        if (!basicAction)
        {
            actionIndex = character.actions.IndexOf(action);
        }
        this.passTurn = passTurn;
        this.dontClean = dontClean;
        this.kind = kind;
    }

    public CharacterActions GetAction(CharacterBehaviour character)
    {
        List<CharacterActions> list = basicAction ? character.basicActions : character.actions;
        // An index out of range for the receiving unit's lists also gives null.
        return actionIndex >= 0 && actionIndex < list.Count ? list[actionIndex] : null;
    }

    public List<HexagonTablePart> GetParts(HexagonTableManager table)
    {
        List<HexagonTablePart> parts = new List<HexagonTablePart>();
        foreach (int id in partIds)
        {
            parts.Add(id < 0 ? null : table.GetPart(id));
        }
        return parts;
    }
}
