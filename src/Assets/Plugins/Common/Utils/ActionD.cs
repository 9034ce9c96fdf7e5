// The game's own action delegates (global namespace), in the arities the callers use.
public delegate void ActionD();

public delegate void ActionD<T>(T arg);

public delegate void ActionD<T1, T2>(T1 arg1, T2 arg2);

public delegate void ActionD<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);

public delegate void ActionD<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);
