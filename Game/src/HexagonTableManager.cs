using System.Collections.Generic;
using UnityEngine;

public class HexagonTableManager : MonoBehaviour {
    #region Fields
    public List<HexagonTablePart> parts = new List<HexagonTablePart>(); //Todas as partes do tabuleiro
    public Vector3 diffSize = new Vector3(); //Tamanho entre todos os hexágonos (Apenas 1)

    public Transform tableBackground; //Background referente a distancia
    public List<Color> partsPallet = new List<Color>();

    public Animator gameCameraAnimator;

    [Header("Settings")]
    [Tooltip("Tamanho automatico entre laterais (Sistema de rede)")]
    public float automaticLenght;

    [Header("Debug")]
    [Tooltip("Teste de distancia")]
    public int testRangeSearch;
    #endregion

    #region Internal
    private static HexagonTableManager instance;

    [Header("Internal")]
    public float maxDistanceSidePart;  //Variavel interesseira (Ela dira o tamanho que percorre em buscas)
    [SerializeField] private CharacterBehaviour behaviourTarget;
    [SerializeField] private HexagonTablePart confirmedSkillPart;

    private List<HexagonTablePart> behaviourParts = new List<HexagonTablePart>();
    private bool hasPlay = false; //Gambiarra nessa bagaça, mas okay
    #endregion

    #region Main Flux
    // Use this for initialization
    private void Awake() {
        instance = this;

        SetTable();
    }

    #endregion

    #region Control
    //Cria o tabuleiro de batalha
    public void SetTable() {
        //Seta o tabuleiro de partes para batalha
        for (int i = 0; i < parts.Count; i++) {
            parts[i].SetAwake();
            parts[i].id = i;
            parts[i].Action = PartBehavior;
            parts[i].sideParts = new List<HexagonTablePart>();
            parts[i].basicBehaviour = 0;
            parts[i].skillBehaviour = 0;
            parts[i].SetViewState(-1);

            if (!GameManager.Instance.MonoPlayer && !GameManager.Instance.IABehaviour && MatchmakingController.Instance.isClient) {
                parts[i].transform.localRotation = Quaternion.Euler(parts[i].transform.localEulerAngles.x,
                                                            parts[i].transform.localEulerAngles.y,
                                                            180);
            }
        }

        SetSideParts();
    }

    public void SetSideParts() {
        //IA Tinha particulas demais, coloca para dar permitido apenas as partes do lado, logo voce n vera mais 23 peças printadas na tela e sim apenas 7 no maximo

        float maxside = 0.0f;
        Vector3 dif = new Vector3();
        float dist = 0;
        float minim = 100000000;
        for (int i = 0; i < parts.Count; i++) {

            for (int i2 = i + 1; i2 < parts.Count; i2++) {
                dif = parts[i].transform.position - parts[i2].transform.position;
                dif = new Vector3(dif.x / diffSize.x, dif.y / diffSize.y, dif.z / diffSize.z);
                dist = dif.magnitude;
                if (dist < automaticLenght) {
                    parts[i].sideParts.Add(parts[i2]);
                    parts[i2].sideParts.Add(parts[i]);

                    //Seta o maior side disponivel
                    if (maxside < dist) {
                        maxside = dist;
                    }
                }
                //Descobre o menor side da peça
                if (dist < minim) {
                    minim = dist;
                }
            }
        }

        maxDistanceSidePart = maxside;

        print(string.Format("Make Scenery{0}=> Min part distance: {1}{0}=> Max side part distance: {2}", System.Environment.NewLine, minim, maxside));
    }

    public HexagonTablePart GetPart(int id) {
        for (int i = 0; i < parts.Count; i++) {
            if (parts[i].id == id) {
                return parts[i];
            }
        }
        return null;
    }

    //Retorna as partes comuns de um alcance
    public List<HexagonTablePart> GetPartsForRange(HexagonTablePart center, int range, bool jumpObstacle, bool addCenter, bool checkType) {
        List<HexagonTablePart> referenceParts = new List<HexagonTablePart>();// Lista de referência, será acumulativa
        List<HexagonTablePart> searchParts = new List<HexagonTablePart> { center }; //Lista de busca, lista que ira buscar as outras proximas a ela
        List<HexagonTablePart> auxParts = new List<HexagonTablePart>(); //Lista auxiliar para controle de datas

        HexagonTablePart attempt = center; // Partes a ser tentada

        //Procura o range entre cada hexe, sempre pelo searchPart
        //Ex: estou no meu hexe, ele provavelmente tem 6 lados ou mais, significa que existem 6 possibilidades, porem eu so
        //exploro os que eu ainda não explorei ainda, por isso o uso do searchList e do referenceList
        //a cada vez que exploro encontro novos hexe, entao os 6 hexes, soa os primeiros a ser explorados, chamo eles de searchList
        //sairei atraveisando todos os seletados da searchList ate terminar o range, tendo em conta que ele não busca os 'hexes' que já estão na lista de referencia

        for (int c = 0; c < range; c++) {
            auxParts.Clear(); //Limpo a lista auxliar para tudo dar certo

            //Aqui eu sou forçado a usar um for padrão, não pode ser o foreach
            for (int i = 0; i < searchParts.Count; i++) {
                for (int i2 = 0; i2 < searchParts[i].sideParts.Count; i2++) {
                    attempt = searchParts[i].sideParts[i2];
                    if (referenceParts.Contains(attempt) || searchParts.Contains(attempt) || auxParts.Contains(attempt) || attempt.id == center.id) {
                        continue; //Já encontramos uma peça iguala ela, não podemos usar mais
                    }

                    if (checkType && !CheckContentType(attempt, center)) {
                        continue;
                    }

                    if (!jumpObstacle) {
                        if (attempt.content != null) { // tem uma peça, provavelmente é um obstáculo, então damos skip
                            continue;
                        }
                    }

                    auxParts.Add(attempt);
                }

                if (c != 0 || addCenter) {
                    referenceParts.Add(searchParts[i]);
                }
            }

            searchParts = new List<HexagonTablePart>(auxParts);
            if (searchParts.Count == 0) {
                break;
            }
        }

        foreach (HexagonTablePart p in searchParts) { //Adiciona por ultimo os que sobraram no searchList
            referenceParts.Add(p);
        }

        return referenceParts;
    }

    //Retorna as partes externas de uma wave, ela faz uma conta para criar uma lista das partes na que se encaixam dentro do aldo da wave
    public List<List<HexagonTablePart>> GetWaveForRange(HexagonTablePart center, int range, bool jumpObstacle, bool addCenter, bool checkType) {
        List<List<HexagonTablePart>> referenceParts = new List<List<HexagonTablePart>>();// Lista de referência, será acumulativa
        List<HexagonTablePart> searchParts = new List<HexagonTablePart> { center }; //Lista de busca, uma wave ela ira buscar as partes dos lados visinhos
        List<HexagonTablePart> auxParts = new List<HexagonTablePart>(); //Lista de auxilio para controle de datas

        HexagonTablePart attempt = center; // Peça que esta sendo procurada

        //Procura o range entre cada hexe, sempre pelo searchPart
        //Igual a lista acima, a diferença é que ela pula as searchLists e parte direto para os lados
        //o primeiro vai na metade da range sendo ressendo depois somente nos lados das ressões já feitas

        for (int c = 0; c < range; c++) {
            auxParts.Clear(); //Limpa a lista auxiliar para o loop poder rodar

            //Aqui eu sou forçado a usar um for padrão, não pode ser o foreach
            for (int i = 0; i < searchParts.Count; i++) {
                for (int i2 = 0; i2 < searchParts[i].sideParts.Count; i2++) {
                    attempt = searchParts[i].sideParts[i2];
                    if (c > 0 && referenceParts.Count > 0 && referenceParts[c - 1].Contains(attempt)) { //Ignora a ressão caso o centrado do hexe seja a da range dianteira
                        continue;
                    }
                    if (searchParts.Contains(attempt) || auxParts.Contains(attempt) || attempt.id == center.id) {
                        continue; //Já encontramos uma peça iguala ela, não podemos usar mais
                    }

                    if (checkType && !CheckContentType(attempt, center)) {
                        continue;
                    }

                    if (!jumpObstacle) {
                        if (attempt.content != null) { // tem uma peça, provavelmente é um obstáculo, então damos skip
                            continue;
                        }
                    }

                    auxParts.Add(attempt);
                }
            }

            referenceParts.Add(new List<HexagonTablePart>(searchParts));

            searchParts = new List<HexagonTablePart>(auxParts);
            if (searchParts.Count == 0) {
                break;
            }
        }

        if (searchParts.Count > 0) { //Adiciona por ultimo os que sobraram no searchList
            referenceParts.Add(new List<HexagonTablePart>(searchParts));
        }

        if (!addCenter) { //Não queremos o center, então damo remove()
            referenceParts.RemoveAt(0);
        }

        return referenceParts;
    }

    //Retorna a lista de partes apartir dela mesma, mas ignorando a area fornexida
    public List<HexagonTablePart> GetOutlineParts(HexagonTablePart center, List<HexagonTablePart> area, int range, bool jumpObstacle, bool checkType) {
        List<HexagonTablePart> referenceParts = new List<HexagonTablePart>();// Lista de referência, será acumulativa
        List<HexagonTablePart> searchParts = new List<HexagonTablePart>(area); //Lista de busca, uma wave ela ira buscar as partes dos lados visinhos
        List<HexagonTablePart> auxParts = new List<HexagonTablePart>(); //Lista de auxilio para controle de datas

        HexagonTablePart attempt; // Peça que esta sendo procurada

        for (int c = 0; c < range; c++) {
            auxParts.Clear(); //Limpa a lista auxiliar para o loop poder rodar
            //Aqui eu sou forçado a usar um for padrão, não pode ser o foreach
            for (int i = 0; i < searchParts.Count; i++) {
                for (int i2 = 0; i2 < searchParts[i].sideParts.Count; i2++) {
                    attempt = searchParts[i].sideParts[i2];
                    if (referenceParts.Contains(attempt) || searchParts.Contains(attempt) || auxParts.Contains(attempt) || attempt.id == center.id || area.Contains(attempt)) {
                        continue; //Já encontramos uma peça iguala ela, não podemos usar mais
                    }

                    if (checkType && !CheckContentType(attempt, center)) {
                        continue;
                    }

                    if (!jumpObstacle) {
                        if (attempt.content != null) { // tem uma peça, provavelmente é um obstáculo, então damos skip
                            continue;
                        }
                    }

                    auxParts.Add(attempt);
                }
            }

            searchParts = new List<HexagonTablePart>(auxParts);
            if (searchParts.Count == 0) {
                break;
            }
        }

        foreach (HexagonTablePart p in searchParts) { //Adiciona por ultimo os que sobraram no searchList
            if (!area.Contains(p)) {
                referenceParts.Add(p);
            }
        }

        return referenceParts;
    }

    //Verifica se o objeto da parte pode passar ou não
    private bool CheckContentType(HexagonTablePart part, HexagonTablePart origin) {
        if (part.content != null) {
            bool answer = true; //Retorno da busca, caso verdadeiro o item esta valendo, caso falso ignore ele da arrray
            switch (part.content.contentType) {
                case TableContentType.Obstacle:
                    answer = false;
                    break;
                case TableContentType.Sneak:
                    int jumps = GetPathForPoints(origin, part).Count - 1; //Pega a quantidade de sides entres as 2 peças
                    int invisibled = 0; //Quantidade maxima de casas que podemos ver essa unidade
                    foreach (TurnEffect e in part.content.effectForTurn) {
                        if (e.type == ActionType.Sneak) {
                            invisibled = int.Parse(e.indexs[0]);
                            break;
                        }
                    }
                    answer = jumps <= invisibled; //Retorna se precisarmos de mais saltos do que a media então não podemos selecionar essa casa
                    break;
                default:
                    break;
            }
            return answer;
        } else {
            return true;
        }
    }

    //Retorna as partes em linha, fazendo o estilo de rotação
    public List<HexagonTablePart> GetLineParts(HexagonTablePart center, HexagonTablePart rotatePoint, int range, int lenght) {
        List<HexagonTablePart> referenceParts = new List<HexagonTablePart>(); //Lista de retorno (Seta 0 ao inicializar)
        List<List<HexagonTablePart>> waveList = GetWaveForRange(rotatePoint, range, true, false, false); //Lista de ramdomica
        List<HexagonTablePart> outlineList = new List<HexagonTablePart>();

        foreach (List<HexagonTablePart> p in waveList) {
            if (p.Contains(center)) {
                outlineList = p;
                break;
            }
        }

        for (int i = 0; i < outlineList.Count; i++) {
            if (outlineList[i].id == center.id) {
                if (lenght > outlineList.Count) {
                    lenght = outlineList.Count;
                    referenceParts = new List<HexagonTablePart>(outlineList);
                    break;
                }
                //Ok, ele encontrou o membro igual o centrado entao normalmente faz a busca infinita
                referenceParts.Add(center); //No primeiro add o center
                outlineList.RemoveAt(i);

                while (referenceParts.Count < lenght) {
                    float minim = 999999;
                    int nearest = 0;
                    for (int i2 = 0; i2 < outlineList.Count; i2++) {
                        float dist = (center.transform.position - outlineList[i2].transform.position).magnitude;
                        if (dist < minim) {
                            minim = dist;
                            nearest = i2;
                        }
                    }
                    referenceParts.Add(outlineList[nearest]);
                    outlineList.RemoveAt(nearest);
                }
                break;
            }
        }

        return referenceParts;
    }

    //Retorna as partes em cruz, é meio dificin de explicar, mais ele vai pegar o anti-path e tambem o anti-side da peça
    public List<HexagonTablePart> GetStarParts(HexagonTablePart center, int range, bool jumpObstacle, bool addCenter, bool checkType) {
        List<HexagonTablePart> referenceParts = GetPartsForRange(center, range, jumpObstacle, addCenter, checkType);
        List<Vector3> sideAngle = new List<Vector3>();

        foreach (HexagonTablePart p in center.sideParts) {
            sideAngle.Add(p.transform.position - center.transform.position);
        }

        //Ok, temos a referencia dos angulos, agora precisamos darmos culling em todos que não tem
        HexagonTablePart auxPart = null;
        Vector3 auxDif = new Vector3();
        Vector3 checkDif = new Vector3();

        for (int i = referenceParts.Count - 1; i >= 0; i--) {
            auxPart = referenceParts[i];
            if (auxPart == center) {
                continue;
            }
            auxDif = auxPart.transform.position - center.transform.position;
            bool check = false;
            for (int i2 = 0; i2 < sideAngle.Count; i2++) {
                checkDif = sideAngle[i2].normalized - auxDif.normalized;
                if (checkDif.magnitude <= 0.001f) {
                    check = true;
                    break;
                }
            }

            if (!check) {
                referenceParts.RemoveAt(i);
            }
        }

        return referenceParts;
    }

    //Usado para o personagem ARQUEIRO (Gera uma 'linha' em meio ao tabuleiro de 360 graus)
    public List<HexagonTablePart> GetStarLine(HexagonTablePart target, HexagonTablePart center, int range, bool jumpObstacle, bool addCenter, bool checkType) {
        List<HexagonTablePart> referenceParts = new List<HexagonTablePart>();
        List<HexagonTablePart> collapseParts = GetPartsForRange(center, range, jumpObstacle, addCenter, checkType);

        //Ok, temos a referencia dos angulos, agora precisamos darmos culling em todos que não tem
        //Dif do target com o center
        Vector3 targetAngle = target.transform.position - center.transform.position;
        HexagonTablePart auxPart = null;
        Vector3 auxDif = new Vector3();
        Vector3 checkDif = new Vector3();

        for (int i = collapseParts.Count - 1; i >= 0; i--) {
            auxPart = collapseParts[i];
            if (auxPart == center) {
                continue;
            }
            auxDif = auxPart.transform.position - center.transform.position;
            checkDif = targetAngle.normalized - auxDif.normalized;
            if (checkDif.magnitude <= 0.001f) {
                referenceParts.Add(auxPart);
            }
        }

        return referenceParts;
    }
    #endregion

    #region Table Behaviour
    //Seta a area total como localizavel, isso no começo do turno do personagem, onde pode ir o basico ou clicar nas skills
    public void SetTableBehaviour(GuiGameplayAction skill) {
        CleanTableBehaviour();

        hasPlay = true;

        //Seta tudo ao redor do character como possível (Partes azules)
        List<HexagonTablePart> characterArea = new List<HexagonTablePart>();
        CharacterActionsConfig actionConfig = skill.action.config;
        switch (actionConfig.searchMode) {
            case AreaType.Star:
            case AreaType.StarLine:
                characterArea = GetStarParts(skill.character.tablePart, actionConfig.range, actionConfig.canJumpPart, actionConfig.hasCenter, false);
                break;
            default:
                characterArea = GetPartsForRange(skill.character.tablePart, actionConfig.range, actionConfig.canJumpPart, actionConfig.hasCenter, true);
                break;
        }

        foreach (HexagonTablePart p in characterArea) {
            p.reference = skill;
            p.SetSkillBehaviour(1, true);
            behaviourParts.Add(p);
        }

        //Filtra e vê áreas com personagens, ex: Skills de dano, que vai para o personagem inimigo
        List<HexagonTablePart> targetArea = FilterListForTargets(characterArea, skill.action, skill.character);

        foreach (HexagonTablePart p in targetArea) {
            p.reference = skill;
            if (p.content != null) {
                p.SetSkillBehaviour(2, true);
            }
            behaviourParts.Add(p);
        }
    }

    //Retorna a área de skill localizada, recoger esta lista depois para setar na parte de comunicação do personagem
    public List<HexagonTablePart> GetActionArea(CharacterActions action) {
        List<HexagonTablePart> list = new List<HexagonTablePart>();

        return list;
    }

    //Seta as partes proximas do personagem para ele andar (Comportamento de andar)
    //Se ele estiver proximo de um destino de personagem inimigo, aparekerar um icone para 'andar em cima' do personagem
    public void SetBasicBehaviour(CharacterBehaviour character) {
        CleanTableBehaviour();

        hasPlay = true;

        CharacterActions walk = character.basicActions[0];
        CharacterActions attack = character.basicActions[1];
        List<HexagonTablePart> characterWalkableArea = new List<HexagonTablePart>();

        if (!character.walked) {
            characterWalkableArea = GetPartsForRange(character.tablePart, walk.config.range, walk.config.canJumpPart, walk.config.hasCenter, true);
        }
        //Tira o hexe que esta embaixo do personagem pois ele ira aparecer '+' e é desncessário ele aparecer no local que ele esta no mundo
        characterWalkableArea.Remove(character.tablePart);
        foreach (HexagonTablePart p in characterWalkableArea) {
            p.SetBasicBehaviour(1, true);
            behaviourParts.Add(p);
        }

        characterWalkableArea.Remove(character.tablePart);
        behaviourParts.Add(character.tablePart);

        SetCharacterPlaying(BattleManager.Instance.GetCurrentCharacter().tablePart);
    }

    //Limpa a área do tabuleiro que fora escolhida para o panel de skills (Dano ou afins)
    public void CleanTableBehaviour() {
        //Cleana o tabuleiro de behabiour
        hasPlay = false;

        foreach (HexagonTablePart p in parts) {
            p.reference = null;
            p.walkAttackReference = null;
            p.SetViewState(-1);
            p.SetSkillBehaviour(0, false);
            p.SetBasicBehaviour(0, false);
            p.UpdateView();
        }

        behaviourParts = new List<HexagonTablePart>();
        behaviourTarget = null;
        confirmedSkillPart = null;
    }
    #endregion

    #region Action Behaviour
    private void PartBehavior(HexagonTablePart part, int action) {
        if (!hasPlay) {
            return; //Basta cancelar tudo
        }

        //Basic Behaviour
        if (part.basicBehaviour != 0 || behaviourTarget != null) {
            if (behaviourTarget && part.basicBehaviour == 0) {
                part = behaviourTarget.tablePart;
            }

            if (action == 3) {
                CharacterBehaviour currentCharacter = BattleManager.Instance.GetCurrentCharacter();

                CharacterActions walk = currentCharacter.basicActions[0];
                CharacterActions attack = currentCharacter.basicActions[1];
                List<HexagonTablePart> characterWalkableArea = new List<HexagonTablePart>();

                if (!currentCharacter.walked) {
                    characterWalkableArea = GetPartsForRange(currentCharacter.tablePart, walk.config.range, walk.config.canJumpPart, walk.config.hasCenter, true);
                }

                //Corrigindo o problema de 'pular' acoes
                if (part.basicBehaviour == 1) {
                    part.basicBehaviour = 4;
                }

                switch (part.basicBehaviour) {
                    case 1: //Volta para vermelho caso clique em um basico
                        foreach (HexagonTablePart p in characterWalkableArea) {
                            if (p.basicBehaviour == 4) {
                                p.SetBasicBehaviour(1, true);
                            }
                        }
                        part.SetBasicBehaviour(4, true);

                        SoundController.CallSound(SoundController.soundUi, 101);
                        break;
                    case 2: //Volta para vermelho como basico caso clique em um que ele ja esteja selecionado
                        //Agora precisamos verificar se o 'target' é do dono atual
                        bool changesParts = false;
                        if (part.content == behaviourTarget) { //Voltara todos para vermelho no caso de talz coisa q pouco provavel
                            if (part.content != null && behaviourTarget != null) {
                                behaviourTarget = null;
                            }
                            changesParts = true;
                        } else {
                            if (behaviourTarget != null) {
                                foreach (HexagonTablePart p in characterWalkableArea) {
                                    if (characterWalkableArea.Contains(p)) {
                                        p.SetBasicBehaviour(1, true);
                                    }
                                }
                            }
                            behaviourTarget = part.content;
                        }

                        //Ok, se for do dono atual ele tem de rodar todos os alentodres da part para brilhar eles também
                        List<HexagonTablePart> attackRangeList = GetPartsForRange(part, attack.config.range, true, false, false);
                        //Corrigir bug de cor vermelha em certos momentos, forsa a ida deles
                        foreach (HexagonTablePart p in attackRangeList) {
                            if (p.content != null && p.content == currentCharacter) {
                                int state = 3; //Nothing
                                if (changesParts) {
                                    state = p.basicBehaviour == 0 ? 3 : 0;
                                }
                                if (state == 3) {
                                    p.walkAttackReference = part;
                                } else {
                                    p.walkAttackReference = null;
                                }
                                p.SetBasicBehaviour(state, true);
                            } else if (characterWalkableArea.Contains(p)) {
                                int state = 3; //Nothing
                                if (changesParts) {
                                    state = p.basicBehaviour == 1 ? 3 : 1;
                                }
                                if (state == 3) {
                                    p.walkAttackReference = part;
                                } else {
                                    p.walkAttackReference = null;
                                }
                                p.SetBasicBehaviour(state, true);
                            }
                        }

                        //Nem todos não são o target (Corrigindo bug de todos ficar vermelho, legal não...)
                        foreach (HexagonTablePart p in characterWalkableArea) {
                            if (behaviourTarget != null) {
                                if (p.basicBehaviour == 1 || p.basicBehaviour == 4) {
                                    p.SetBasicBehaviour(0, true);
                                }
                            } else {
                                if (p.basicBehaviour == 0) {
                                    p.SetBasicBehaviour(1, true);
                                }
                            }
                        }

                        SoundController.CallSound(SoundController.soundUi, (behaviourTarget ? 101 : 103));

                        break;
                    case 3: //Seta a area de caminho em semi-transparente irritante para o player ver por onde ira andar (Os 2 anteriores), se caso confirmado
                        GuiGameplayManager.Instance.CleanActions(); //Com camera lokada não da para death up...
                        NetworkingClientMessageController.Instance.SendNetworkingPlayerAction(new CharacterActionMessage(
                            currentCharacter,
                            new List<HexagonTablePart>() { part, part.walkAttackReference },
                            currentCharacter.basicActions[2],
                            true, false,
                            1
                        ));

                        CleanTableBehaviour();
                        behaviourTarget = null;

                        SoundController.CallSound(SoundController.soundUi, 102);
                        break;
                    case 4: //Caso comece o comportamento dos 4 box da volta()
                        GuiGameplayManager.Instance.CleanActions(); //Com camera lokada não da para death up...
                        //Envia os date para caminho ok de o boss	 vulgo player
                        if (CharacterBehaviour.canWalkAndSkill) {
                            currentCharacter.walked = true;
                            NetworkingClientMessageController.Instance.SendNetworkingPlayerAction(new CharacterActionMessage(
                                currentCharacter,
                                new List<HexagonTablePart>() { part },
                                walk,
                                false, false,
                                0
                            ));
                        } else {
                            NetworkingClientMessageController.Instance.SendNetworkingPlayerAction(new CharacterActionMessage(
                                currentCharacter,
                                new List<HexagonTablePart>() { part },
                                walk,
                                true, false,
                                0
                            ));
                        }
                        CleanTableBehaviour();
                        SoundController.CallSound(SoundController.soundUi, 102);
                        break;
                }
            }
        }

        //Skill Behaviour
        else if (part.skillBehaviour != 0 || confirmedSkillPart != null) {
            if (action == 2 && Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Ended) { //Basta converter ok?
                action = 3;
            }

            if (confirmedSkillPart != null && action == 3 && part.skillBehaviour != 4) { //Caso clique em alguma coisa no position confirmd, voltar pelo amor de deus
                SetTableBehaviour(confirmedSkillPart.reference);
                confirmedSkillPart = null;
            }

            if (part.skillBehaviour != 0 && part.reference != null) {
                List<HexagonTablePart> lenghtParts = (part.reference == null) ? new List<HexagonTablePart>() : GetLenghtSkill(part); //Calculo das area com efeito

                //Previne que o usuário toque na parte da lateral
                if ((lenghtParts.Count > 1 && part.skillBehaviour == 1) || part.skillBehaviour == 2) {
                    if (action == 3) {
                        part.skillBehaviour = 4;
                    }
                }

                switch (part.skillBehaviour) {
                    case 1:
                    case 2: //Quando ele clica na casa (Primeiro clique ele calcula o lenght)
                        if (action == 3) {
                            if (part.reference.action.config.lenght <= 0 && part.skillBehaviour != 2) {
                                SoundController.CallSound(SoundController.soundUi, 105);
                                break;
                            }
                            //Confirma a posição por cima da da lenghtPart para que no segundo toque automaticamente recalcule os dates
                            if (lenghtParts.Count > 0) {
                                lenghtParts[0].SetSkillBehaviour(4, true);
                                confirmedSkillPart = lenghtParts[0];
                                for (int i = 1; i < lenghtParts.Count; i++) {
                                    lenghtParts[i].SetSkillBehaviour(3, true);
                                }

                                SoundController.CallSound(SoundController.soundUi, 101);

                                //Esse action tem Knockback para ser realizado
                                CalculateKnockbackEffect(part, lenghtParts);
                                break;
                            }

                            SoundController.CallSound(SoundController.soundUi, 105);
                        }
                        break;
                    case 3: //Esse estado é devido a parte de cima dos 3 stados que ele da skip antes de chegar na area
                        break;
                    case 4: //Confirma e envia os dados para o server
                        if (action == 3) {
                            SendPlayerSkill(part, lenghtParts);
                            confirmedSkillPart = null;
                        }
                        break;
                    default:
                        break;
                }
            } else if (action == 3) {
                SoundController.CallSound(SoundController.soundUi, 105);
            }

        } else if (action == 3) {
            SoundController.CallSound(SoundController.soundUi, 105);
        }
    }

    #region Skill Calculation
    //Calcula e retorna lenght
    public List<HexagonTablePart> GetLenghtSkill(HexagonTablePart part) {
        return GetLenghtSkill(part.reference.character, part.reference.action, part);
    }

    //Local para calcular o lenght (Se a skill for Circle ou Star, recalcula para ele)
    public List<HexagonTablePart> GetLenghtSkill(CharacterBehaviour character, CharacterActions action, HexagonTablePart part) {
        List<HexagonTablePart> lenghtParts = new List<HexagonTablePart>();

        CharacterActionsConfig actionConfig = action.config;
        switch (actionConfig.searchMode) {
            case AreaType.Circle:
                lenghtParts = GetPartsForRange(part, actionConfig.lenght, actionConfig.canJumpPart, true, false);
                break;
            case AreaType.CircleLenght:
                lenghtParts = GetPartsForRange(character.tablePart, actionConfig.range, actionConfig.canJumpPart, true, true);

                //Retira o 'target' da característica de lentgh
                if (lenghtParts.Contains(part)) {
                    lenghtParts.Remove(part);
                    lenghtParts.Insert(0, part);
                }

                //Filtra a lista para não possuir nenhum 'outsider' (Pessoas não solicitaveis)
                lenghtParts = FilterListForTargets(lenghtParts, action, character);
                break;
            case AreaType.Line:
                lenghtParts = GetLineParts(part, character.tablePart, actionConfig.range, actionConfig.lenght);
                List<List<HexagonTablePart>> combinations = MathUtil.GetCombination(lenghtParts, true);

                float minim = 999999; //Cameo da combinação

                foreach (List<HexagonTablePart> combination in combinations) {
                    float dis = 0.0f;
                    for (int i = 1; i < combination.Count; i++) {
                        dis += (combination[0].transform.position - combination[i].transform.position).magnitude;
                    }
                    if (dis < minim) {
                        lenghtParts = new List<HexagonTablePart>(combination);
                        minim = dis;
                    }
                }
                break;
            case AreaType.Star:
                lenghtParts = GetStarParts(part, actionConfig.lenght, actionConfig.canJumpPart, true, false);
                break;
            case AreaType.StarLine:
                lenghtParts = GetStarLine(part, character.tablePart, actionConfig.range, actionConfig.canJumpPart, true, false);
                break;
        }

        return lenghtParts;
    }
    #endregion

    #region Vetory Calculation
    //Calcula se a skill tem movimento (Kanockback) em alguma das peças selecionadas no lenght e os fazem retornar para a list de knockback
    private void CalculateKnockbackEffect(HexagonTablePart part, List<HexagonTablePart> lenghtParts) {
        foreach (ActionEffect e in part.reference.action.effects) {
            if (e.effect == ActionType.Knockback || e.effect == ActionType.ConditionalKnockback) {
                List<HexagonTablePart> knockbackParts = FilterListForTargets(lenghtParts, part.reference.action, part.reference.character);
                foreach (HexagonTablePart p in knockbackParts) {
                    SetKnockbackDirection(p, part.reference.character.tablePart, int.Parse(e.indexs[0]));
                }
            }
        }
    }

    //Seta a direção do vetor no primatildo (Está na skills que movem o personagem para algum outro lugar)
    private void SetKnockbackDirection(HexagonTablePart target, HexagonTablePart origin, int force) {
        HexagonTablePart current = target;
        Vector3 originPosition = origin.transform.position;
        float dist = 0;

        for (; force > 0; force--) {
            HexagonTablePart furtherPart = null;
            float value = -1;

            foreach (HexagonTablePart p in current.sideParts) {
                if (p.content != null) {
                    continue;
                }
                dist = (p.transform.position - originPosition).magnitude;
                if (dist > value) {
                    furtherPart = p;
                    value = dist;
                }
            }

            if (furtherPart == null) { //Caso vir -1 é que ele acabou a lista de possiveis onde ele pode ir
                current = null;
                break;
            }

            HexagonTablePart daddy = current;
            current = furtherPart;

            furtherPart.SetViewState(5);
            furtherPart.animController.SetInteger("Behaviour", 0);

            //Gera o angulo em graus
            float angle = 0;
            Vector3 dif = furtherPart.arrowPivot.transform.position - daddy.transform.position;
            dif = dif.normalized;
            angle = Mathf.Atan2(dif.z, dif.x) * Mathf.Rad2Deg;
            if (MatchmakingController.Instance.isClient) angle += 180;
            furtherPart.arrowPivot.transform.localRotation = Quaternion.Euler(0, 0, angle); //Seta o angulo de rotação
            behaviourParts.Add(furtherPart);
        }
    }
    #endregion

    //As peças no lenghtParts (Tem de ser fitradas para targeting) ou aqueles que estão sem target (Part)
    private void SendPlayerSkill(HexagonTablePart part, List<HexagonTablePart> effectParts) {
        part.reference.action.config.turnCount = 0;
        part.reference.action.config.usedCount++;
        GuiGameplayManager.Instance.CleanActions();
        NetworkingClientMessageController.Instance.SendNetworkingPlayerAction(new CharacterActionMessage(
            part.reference.character,
            effectParts,
            part.reference.action,
            true, false,
            2
        ));
        CleanTableBehaviour();
        confirmedSkillPart = null;

        SoundController.CallSound(SoundController.soundUi, 102);
    }
    #endregion

    #region Filter Lists
    //Filtra uma lista apartir dos 'targets' de busca da skill (Usado nas lists, o input normalmente para o FilterSkillTargets)
    public List<HexagonTablePart> FilterListForTargets(List<HexagonTablePart> partList, CharacterActions action, CharacterBehaviour origin) {
        List<HexagonTablePart> refenrceList = new List<HexagonTablePart>();

        List<ActionTarget> actionTargets = new List<ActionTarget>();
        foreach (ActionEffect e in action.effects) {
            if (e.target == ActionTarget.Null) {//Não tem target, não queremos ver
                continue;
            }

            if (e.effect == ActionType.HoldAnim) {
                if (!action.config.hasCenter) { //Caso tenha Hold anim mais não tenha center 
                    continue;
                }
            }

            if (e.effect == ActionType.HoldAnimToTarget) {
                if (!action.config.hasCenter) { //Caso tenha Hold anim mais não tenha center 
                    continue;
                }
            }

            if (e.effect == ActionType.SoundBehaviour) {
                continue;
            }

            if (!actionTargets.Contains(e.target)) { //Adiciona apenas os novos
                actionTargets.Add(e.target);
            }
        }

        //Apartir daqui temos as variaveis para fazer a filtragem da lista
        foreach (HexagonTablePart p in partList) {
            foreach (ActionTarget target in actionTargets) {
                if (CheckTarget(target, p, origin)) {
                    refenrceList.Add(p);
                    break;
                }
            }
        }

        return refenrceList;
    }

    private bool CheckTarget(ActionTarget target, HexagonTablePart part, CharacterBehaviour origin) {
        if (target == ActionTarget.All) {
            return true; //todos apenas retorna true, mais verifica antes para evitar travegem do sistema
        }

        if (target != ActionTarget.Empty) {
            if (part.content == null) {
                return false; //Caso não tenha nada em cima e não for passsiver, não interessa a gente
            }
        }

        switch (target) {
            case ActionTarget.Empty:
                if (part.content == null) {
                    return true; //Posição vazia
                } else {
                    return false;
                }
            case ActionTarget.AllCharacter:
                if (part.content != null) {
                    return true; //Local ocupado
                } else {
                    return false;
                }
            case ActionTarget.Enemy:
                if (part.content.userId != origin.userId) {
                    return true; //Player inimigo
                } else {
                    return false;
                }
            case ActionTarget.This:
                if (part.content.userId == origin.userId && part.content.characterId == origin.characterId) {
                    return true; //Apenas o proprio player
                } else {
                    return false;
                }
            case ActionTarget.Ally:
                if (part.content.userId == origin.userId) {
                    return true; //Player dono
                } else {
                    return false;
                }
            case ActionTarget.OtherAlly:
                if (part.content.userId == origin.userId && part.content.characterId != origin.characterId) {
                    return true; //Apenas player aliado 
                } else {
                    return false;
                }

            default:
                break; //Falha, retornar falso depois desse break;
        }
        return false;
    }
    #endregion

    #region Pathfinder
    //Gera os caminhos normalmente a parte de cima (Com peso)
    public static List<HexagonTablePart> GetPathForPointsWeight(HexagonTablePart startPoint, HexagonTablePart endPoint) {
        List<HexagonTablePart> calculatedPath = GetPathForPoints(startPoint, endPoint);

        int meanStepJumps = calculatedPath.Count - 1;

        StarNode start = new StarNode { current = startPoint, weight = 0, dad = null, children = new List<StarNode>(), totalLenght = 0 }; //pego o hexe atual e transformo em node, seu peso é zero pois é onde esta
        StarNode done = start;

        List<StarNode> collapseList = new List<StarNode>(); //List de receptables
        List<StarNode> searchList = new List<StarNode> { start }; //Lista de busca
        List<StarNode> pairList = new List<StarNode>(); //Lista de palpites
                                                        //Eu vimagina uma lista zero, na qual so terá o centro e ai sera as peças do lado desse centro, todas eles como os possiveis filhos do centro

        StarNode testStar = start;
        //Busca dos caminhos, vai com base no peso que esta nos hexes, logo se ele achar um hexe que é com skill, ele não irá por ela (entendeu?)
        //Ele fará a busca (Render 0 se ele já soube o caminho mais curto pois não existe), com base num array de 'numero || hexe adjecentes',
        //ex: 7 || hexe||hexe||hexe||hexe||hexe||hexe||hexe, na qual cada hexa, eu sou seu pai
        for (int i = 0; i < meanStepJumps; i++) {
            pairList.Clear(); //Limpando a lista auxiliar dos hexes que estão nessa lista de attach

            for (int i2 = 0; i2 < searchList.Count; i2++) {
                //Dar skip no interessante
                for (int i3 = 0; i3 < searchList[i2].current.sideParts.Count; i3++) {
                    if (searchList[i2].current.sideParts[i3].content != null && searchList[i2].current.sideParts[i3].id != endPoint.id) {
                        continue; //retornar
                    }

                    //gerar uma nova variavel de skip e coloca-la na lista de attack no indice atual do searchList
                    start = new StarNode
                    {
                        current = searchList[i2].current.sideParts[i3],
                        weight = searchList[i2].weight,
                        dad = searchList[i2],
                        children = new List<StarNode>(),
                        totalLenght = searchList[i2].totalLenght + 1
                    };

                    testStar = start;

                    if (testStar.current.localSpell != null) { //Agora verifica se tem algum outro local spell nele, caso ele tenha aumente o peso dessa peça

                        if (testStar.current.localSpell.action.config.skillEffectType == 0 && testStar.current.localSpell.origin.userId != startPoint.content.userId) {
                            testStar.weight += 101;
                        }
                    } else {
                        testStar.weight += 1; //Aumenta 1 de peso na peça
                    }

                    if (testStar.totalLenght > meanStepJumps) {
                        continue; //Caso a distancia esteja acima do curto, damos test para essa peça
                    }

                    pairList.Add(testStar); //Adiciona na lista de attach, uma lista de comparação para não cometer erros
                }

                collapseList.Add(searchList[i2]);
            }

            searchList = new List<StarNode>(pairList); //Seta a lista de turno (Ultimo search = pair)

            if (searchList.Count == 0) {
                break; //Nenhum elemento novo, melhor parar
            }
        }

        foreach (StarNode s in searchList) { //Adiciona por ultimo os que sobraram no searchList
            collapseList.Add(s);
        }

        //Calcular pelo caminho mais barato de todos (O que mais se encaixa como o nosso caminho, o q n tem algum hexe ruim)
        int better = -1;
        float weight = 9999999;
        for (int i = 0; i < collapseList.Count; i++) {
            if (collapseList[i].current.id == endPoint.id) {
                if (collapseList[i].weight < weight) {//Achounos heeeeeeeee new record
                    better = i;
                    weight = collapseList[i].weight;
                }
            }
        }

        if (better < 0) {
            return calculatedPath; //Nenhum caminho chegou ao fim, fica o caminho normal
        }

        List<HexagonTablePart> result = new List<HexagonTablePart>();
        StarNode current = collapseList[better];

        while (true) {
            result.Insert(0, current.current);
            if (current.dad == null) {
                break;
            }
            current = current.dad;
        }

        return result;
    }

    //Gera os caminhos normalmente (Sem peso)
    public static List<HexagonTablePart> GetPathForPoints(HexagonTablePart startPoint, HexagonTablePart endPoint) {
        List<HexagonTablePart> parts = new List<HexagonTablePart> { startPoint }; //Lista de retorno

        //Algoritmo de dist
        while (true) {
            float dist = 9999;
            HexagonTablePart nearest = null;

            foreach (HexagonTablePart p in parts[parts.Count - 1].sideParts) {
                if (p.id != endPoint.id) {
                    if (p.content != null) {
                        continue; //Retorne menino
                    }
                }

                if (parts.Contains(p)) {
                    continue; //Retorne menino
                }

                float ndis = (p.transform.position - endPoint.transform.position).magnitude;
                if (ndis < dist) {
                    dist = ndis;
                    nearest = p;
                }
            }

            if (nearest == null) {
                break; //Não conseguiu concluir, sai show
            }

            parts.Add(nearest);

            if (nearest.id == endPoint.id) {
                break; //Ok, chegou no ponto final (Men tem de ir pra la)
            }
        }

        return parts;
    }
    #endregion

    #region Play State
    //Toda vez que se comecar/logo depois de escolher o personagem para jogar, ele ai ficar com fluxo para passar end-to-end (Ele estara live no personagem que ele está)
    public void SetCharacterPlaying(HexagonTablePart part) {
        if (part == null) { //Retorno (Talz ou not the part in round (Nesse caso pode quebrar alguma coisa so acho kkkkkkkkkk))
            foreach (CharacterBehaviour c in BattleManager.Instance.characterQueue) {
                if (c.state != CharacterState.Dead) {
                    c.tablePart.SetCurrentCharacter(false);
                }
            }
            return;
        }

        part.SetCurrentCharacter(true);
        CharacterBehaviour character = part.content;
        foreach (CharacterBehaviour c in BattleManager.Instance.characterQueue) {
            if (c.state == CharacterState.Dead || c == character) {
                continue;
            }
            c.tablePart.SetCurrentCharacter(false);
        }
    }
    #endregion

    #region Optimization Lists
    //Retorna os Id's das peças numa lista de inumeros int's
    public List<int> GetIdFromPart(List<HexagonTablePart> p) {
        List<int> result = new List<int>();

        foreach (HexagonTablePart t in p) {
            result.Add(t.id);
        }

        return result;
    }


    //Retorna o id's das peças numa matriz de inumeros objetos
    public List<HexagonTablePart> GetPartFromId(List<int> ids) {
        List<HexagonTablePart> parts = new List<HexagonTablePart>();

        foreach (int i in ids) {
            foreach (HexagonTablePart p in this.parts) {
                if (p.id == i) {
                    parts.Add(p);
                }
            }
        }

        return parts;
    }
    #endregion

    #region Table Behaviour
    //Retorna o estado do behaivor da parte selecionada (Se ela esta ativa ou não)
    public bool IsPartBehaviourTarget(HexagonTablePart p) {
        if (p == null) return false;

        if (behaviourParts.Contains(p)) {
            return p.basicBehaviour == 0; //Retorna o estado do battle mode da peça
        } else {
            return false;
        }
    }
    #endregion

    #region Properties
    public static HexagonTableManager Instance {
        get {
            return instance;
        }
    }
    #endregion
}
