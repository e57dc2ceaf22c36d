/*
 * Pairs an effect coroutine with a flag marking it as asynchronous.
 */
using System.Collections;

public class EffectCorotine
{
    public IEnumerator corotine;
    public bool isAsync;
}
