/*
 * PlayMaker action base holding a CompositeDisposable; Add registers one and returns this action
 * for chaining.
 */
using System;
using HutongGames.PlayMaker;
using Yarx;

public class FsmStateActionWithDisposable : FsmStateAction {
    protected CompositeDisposable _disposable = new CompositeDisposable();
    
    protected FsmStateActionWithDisposable Add(IDisposable disposable) {
        _disposable.Add(disposable);
        return this;
    }

}
