// Board cell input: action 0 = enter, 2 = exit, 3 = click (HexagoTableCollider).
public delegate void InteractablePart(HexagonTablePart part, int action);
