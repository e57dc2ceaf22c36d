/*
 * Shows one character portrait in the gameplay GUI. SetCharacter binds a PlayerCharacter and its
 * owner's id, picks the alive or dead face, colours the frames as ally or enemy and sets the
 * health bar from BattleManager's CharacterBehaviour. The characterId and playerId it stores are
 * what UpdateEffects uses to look the character up again, so SetCharacter has to run first. Effect
 * icons come from a reuse pool: GetEffectContent reactivates a hidden Image or instantiates a copy
 * of effectContent, and CleanEffects hides every pooled icon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuiGameplayCharacter : MonoBehaviour
{
    public Image icon;
    public Image backgroundTeamColor;
    public Image frameUp;
    public Image frameDown;
    public Animator animController;

    [Header("Status")]
    public Image lifeBar;

    [Header("Effects")]
    public Transform effectHolder;
    public Image effectContent;

    [Header("State")]
    public GameObject stateHolderDie;

    [HideInInspector]
    public int characterId;
    [HideInInspector]
    public string playerId;
    [HideInInspector]
    public List<Image> effectsPool = new List<Image>();

    public void SetCharacter(PlayerCharacter info, string userId, bool isDie = false)
    {
        //Clear content view..
        if (info == null)
        {
            // A null info clears and hides the slot; playerId keeps its previous value.
            characterId = -1;
            icon.sprite = null;
            backgroundTeamColor.color = Color.white;
            gameObject.SetActive(false);
            return;
        }

        bool isAlly;
        Character content = GameManager.Instance.data.GetCharacter(info.characterId);
        CharacterViewPackage package = GameManager.Instance.content.GetCharacterPackage(content.id);
        characterId = info.characterId;
        playerId = userId;

        if (isDie)
        {
            icon.sprite = GameManager.Instance.content.GetCharacterPackage(this.characterId).iconFaceGameplayDie;
            stateHolderDie.gameObject.SetActive(true);
            CleanEffects();
        }
        else
        {
            icon.sprite = package.iconFaceGameplayLife;
            stateHolderDie.gameObject.SetActive(false);
        }

        //User Team, On gameplay GuiManager
        if (GameManager.Instance.spectateMode)
        {
            isAlly = userId == GameManager.spectateUser.id;
        }
        else if (GameManager.Instance.MonoPlayer)
        {
            isAlly = userId == BattleManager.Instance.GetCurrentCharacter().userId;
        }
        else
        {
            isAlly = userId == GameManager.user.id;
        }

        GuiGameplayManager manager = GuiGameplayManager.Instance;

        // Unity's implicit bool check skips any frame Image left unassigned.
        if (backgroundTeamColor)
        {
            backgroundTeamColor.color = isAlly ? manager.allyColorUp : manager.enemyColorUp;
        }
        if (frameUp)
        {
            frameUp.color = isAlly ? manager.allyColorUp : manager.enemyColorUp;
        }
        if (frameDown)
        {
            frameDown.color = isAlly ? manager.allyColorDown : manager.enemyColorDown;
        }

        CharacterBehaviour behaviour = BattleManager.Instance.GetCharacter(userId, info.characterId);

        // Bar fill is current health over basic health.
        SetGuiHealth(behaviour.status.health, behaviour.statusBasic.health);

        gameObject.SetActive(true);
    }

    public void UpdateEffects()
    {
        // Holder is hidden while icons are assigned and shown again at the end.
        effectHolder.gameObject.SetActive(false);

        CharacterBehaviour character = BattleManager.Instance.GetCharacter(playerId, characterId);
        GuiGameplayManager guiManager = GuiGameplayManager.Instance;


        //Effects..
        foreach (TurnEffect e in character.effectForTurn)
        {
            switch (e.type)
            {
                case ActionType.Bleeding:
                    GetEffectContent().sprite = guiManager.effectsSprite[1];
                    break;
                case ActionType.Stun:
                    GetEffectContent().sprite = guiManager.effectsSprite[0];
                    break;
                // A protection icon goes on another character's portrait, found with indexs[0] as
                // user id and indexs[1] parsed as character id; int.Parse throws if it is not an
                // integer.
                case ActionType.Protection:
                    CharacterBehaviour target = BattleManager.Instance.GetCharacter(e.indexs[0], int.Parse(e.indexs[1]));
                    target.gui.GetEffectContent().sprite = guiManager.effectsSprite[2];
                    break;
            }
        }
        // A dead character ends with every icon hidden, even if effects are still listed.
        if (character.state == CharacterState.Dead)
        {
            CleanEffects();
        }
        effectHolder.gameObject.SetActive(true);
    }

    public void CleanEffects()
    {
        foreach (Image img in effectsPool)
        {
            img.gameObject.SetActive(false);
        }
    }

    public Image GetEffectContent()
    {
        // The first inactive entry is reused, so icons fill pool slots in order before any new one
        // is made.
        for (int i = 0; i < effectsPool.Count; i++)
        {
            if (!effectsPool[i].gameObject.activeSelf)
            {
                Image recicledContent = effectsPool[i];
                recicledContent.gameObject.SetActive(true);
                return recicledContent;
            }
        }
        // The copy is parented under effectHolder and kept in the pool for later reuse.
        Image newContent = Instantiate(effectContent, effectHolder);
        newContent.gameObject.SetActive(true);
        effectsPool.Add(newContent);
        return newContent;
    }

    public void SetStateContent(CharacterState state)
    {
        switch (state)
        {
            // Dead also asks the manager to refresh its character queue.
            case CharacterState.Dead:
                CleanEffects();
                icon.sprite = GameManager.Instance.content.GetCharacterPackage(this.characterId).iconFaceGameplayDie;
                stateHolderDie.gameObject.SetActive(true);
                GuiGameplayManager.Instance.UpdateCharacterQueue(false);
                break;
            default:
                stateHolderDie.gameObject.SetActive(false);
                break;
        }
    }

    public void SetGuiHealth(int valor, int total)
    {
        // Float division so integer health gives a fraction, e.g. 45 of 60 fills 0.75.
        lifeBar.fillAmount = ((float)valor / (float)total);
    }

    public void SetAnimatorSelect(bool state)
    {
        animController.SetBool("isPlaying", state);
    }


}
