// Animation event callback of CharacterAnimator (CharacterBehaviour.AnimRegister).
public delegate void AnimRegister(int register);
