using System.Collections;
using System.Collections.Generic;
using Evolution.Util;
using UnityEngine;

/// <summary>
/// Контроллер консоли отладки
/// </summary>
public class DebugConsoleController : MonoBehaviour, IDebugEchoListener
{
    public UIInput CmdInput;

    public UILabel CmdText;

    public UIButton ExecuteBut;

    public UIButton ClearBut;

    public UIDraggablePanel TextPanel;

    public UIGrid DropMenu;

    int _lineLength;

    string[] _senseCmds = new string[0];

    #region MonoBehaviour

    public void OnEnable()
    {
        CmdInput.selected = true;     //Сразу готовы к вводу команд
        CmdInput.text = string.Empty; //Очищаем окно ввода после возвращения в окно отладки
        UpdateCmdText();
        _lineLength = 0;
        ShowDropMenu(false, true);

        DebugConsole.I.RegisterEchoListner(this); //Подписываемся на интерфейс обратных вызовов - для получения информации при любом выводе
    }
    

    //Отписка от старой консоли
    public void OnDisable()
    {
        //Отписываемся от интерфейса обратных вызовов, чтобы сохранить ресурсы
        DebugConsole.I.UnregisterEchoListner(this);
    }


    #endregion

    void UpdateCmdText()
    {
        bool firstStr = true;
        CmdText.text = string.Empty;

        foreach (string str in DebugConsole.I.Lines)
        {
            CmdText.text += (firstStr ? string.Empty : "\n") + str;
            firstStr = false;
        }
    }

    /// <summary>
    /// Отрисовка подсказок
    /// </summary>
    void ShowDropMenu(bool show, bool recursive)
    {
        if (recursive)
        {
            NguiUtil.ShowWidgetsRecursively(DropMenu.gameObject, show);
        }
        else
        {
            NguiUtil.ShowWidget(DropMenu.gameObject, show);
        }
    }

    UILabel GetButtonLabel(GameObject button)
    {
        return (button.transform.FindChild("Label")).GetComponent<UILabel>();
    }

    IEnumerator ScrollToEnd()
    {
        yield return null; //Нужно пропустить 1 кадр, иначе не вычисляются размеры уже добавленного текста
        yield return new WaitForEndOfFrame();

        if (TextPanel.shouldMoveVertically)
        {
            TextPanel.relativePositionOnReset = new Vector2(0, 1);
            TextPanel.ResetPosition();
            TextPanel.RestrictWithinBounds(true);
        }
    }

    void OnCmdSubmit(string inputString)
    {
        //Если есть подсказки, то текст бинда заменяется текстом первой подсказки
        if (_senseCmds.Length > 0)
        {
            string cmd = _senseCmds[0];
            CmdInput.text = cmd;
            inputString = cmd;
        }

        CmdInput.selected = true; //Возвращаем фокус т.к. NGUI сбрасыват при сабмите
        DebugConsole.I.ExecuteCommand(inputString);

    }

    #region Работа с UI

    void OnButtonClick(GameObject sender)
    {
        if (sender == ExecuteBut.gameObject)
        {
            DebugConsole.I.ExecuteCommand(CmdInput.text);
            return;
        }

        if (sender == ClearBut.gameObject)
        {
            CmdText.text = string.Empty;
            DebugConsole.I.Clear();
            TextPanel.relativePositionOnReset = new Vector2(0, 0); //Сбрасываем скролл
            TextPanel.ResetPosition();
            return;
        }
    }

    void OnDropMenuSelect(GameObject sender)
    {
        UILabel label = GetButtonLabel(sender);
        CmdInput.text = label.text;
    }

    #endregion


    #region IDebugEchoListener implementation

    public void Echo(DebugCommandMessage messageType, string text)
    {
        UpdateCmdText();
        StartCoroutine(ScrollToEnd()); //Скролл с задержкой
    }
    
    
    #endregion

    #region Update

    /// <summary>
    /// Обработка ввода с клавиатуры (box) - для приема вводимых данных их подсказок
    /// </summary>
    void Update ()
    {
        if (_lineLength != CmdInput.text.Length)
        {
            _lineLength = CmdInput.text.Length;
            _senseCmds = _lineLength > 0 ? DebugConsole.I.InteliSense(CmdInput.text) : new string[0];

            if (_senseCmds.Length > 1 || (_senseCmds.Length == 1 && _senseCmds[0] != CmdInput.text))
            {
                ShowDropMenu(true, false);

                for (int i = 0; i < DropMenu.transform.childCount; i++)
                {
                    int ind = DropMenu.transform.childCount - i - 1;
                    var button = DropMenu.transform.GetChild(ind).GetComponent<UIButton>();

                    NguiUtil.ShowWidgetsRecursively(button.gameObject, (i < _senseCmds.Length));

                    UILabel label = GetButtonLabel(button.gameObject);
                    if (i < _senseCmds.Length)
                    {
                        label.text = _senseCmds[i];
                    }
                }
            }
            else
            {
                ShowDropMenu(false, true);
            }
        }

    }
    #endregion
}
