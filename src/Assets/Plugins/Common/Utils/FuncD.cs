// The game's own function delegates (global namespace), in the arities the callers use.
public delegate TResult FuncD<TResult>();

public delegate TResult FuncD<T, TResult>(T arg);

public delegate TResult FuncD<T1, T2, TResult>(T1 arg1, T2 arg2);
