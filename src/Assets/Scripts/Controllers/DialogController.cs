/*
 * Shows either one text line or a list of answer rows over a full-screen click catcher, and
 * reports clicks as GUIDialogClicked messages on the main command stream. The text form clears the
 * question data, so clicks can then only dismiss the dialog.
 */
using System;
using UnityEngine;

public class DialogController : MonoBehaviour
{
    private GUIController.QuestionsData _questionsData;

    public Transform Root;

    public UILabel Text;

    public UILabel[] Questions;

    internal void Init(string text)
    {
        _questionsData = null;
        Text.transform.parent.parent.gameObject.SetActive(true);
        Text.text = text;

        foreach (var label in Questions)
        {
            (label).transform.parent.gameObject.SetActive(false);
        }

        InitCollider();
    }

    private void InitCollider()
    {
        // The root collider must be a BoxCollider, since any other type fails the cast; it is made
        // twice the 2D screen size so a tap anywhere hits it.
        var boxCollider = (BoxCollider)Root.gameObject.collider;
        if (boxCollider == null)
        {
            throw new NullReferenceException("boxCollider");
        }
        boxCollider.size = new Vector3(UICamera.ScreenWidth2D * 2, UICamera.ScreenHeight2D * 2, 0);
    }

    internal void Init(GUIController.QuestionsData data)
    {
        _questionsData = data;
        Text.transform.parent.parent.gameObject.SetActive(false);

        foreach (var question in Questions)
        {
            (question).transform.parent.gameObject.SetActive(false);
        }

        // Shows the first questions.Length rows; more questions than labels would index past
        // Questions.
        for (var i = 0; i < data.questions.Length; i++)
        {
            var question = Questions[i];
            (question).transform.parent.gameObject.SetActive(true);
            question.text = data.questions[i].Phrase;
        }

        InitCollider();
    }

    public void ClickHandler(GameObject obj)
    {
        if (null != obj && obj.name == "BgRoot")
        {
            CommandsStreams.Main.OnNext(new GUIDialogClicked(null));
            return;
        }

        // && binds tighter than ||, so this returns for a non-null object that isn't a Question
        // row, or when no question data is set. A null object with data matches no row and sends
        // nothing.
        if (null != obj && !obj.name.StartsWith("Question") || _questionsData == null)
        {
            return;
        }

        _questionsData.questionIndex = -1;
        for (var i = 0; i < Questions.Length; i++)
        {
            if (obj == Questions[i].transform.parent.gameObject)
            {
                _questionsData.questionIndex = i;
                CommandsStreams.Main.OnNext(new GUIDialogClicked(_questionsData));
                // After one row is chosen, further row clicks stop reaching this handler until
                // EnableQuestionColliders(true).
                EnableQuestionColliders(false);
                break;
            }
        }
    }

    public void ClickLastQuestion()
    {
        if (_questionsData == null || Questions.Length == 0)
        {
            CommandsStreams.Main.OnNext(new GUIDialogClicked(null));
            return;
        }

        if (_questionsData.questions == null || _questionsData.questions.Length == 0)
        {
            return;
        }

        // Chooses the last question, e.g. index 2 of three.
        _questionsData.questionIndex = _questionsData.questions.Length - 1;
        CommandsStreams.Main.OnNext(new GUIDialogClicked(_questionsData));
    }

    internal void EnableQuestionColliders(bool enable)
    {
        foreach (var question in Questions)
        {
            question.transform.parent.collider.enabled = enable;
        }
    }
}
