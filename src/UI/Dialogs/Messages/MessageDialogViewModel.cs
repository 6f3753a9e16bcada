/*
 * View model for a modal message dialog whose result is the button the user pressed. Each static
 * Show method builds an instance from text, title, icon and a set of button flags, then awaits
 * ShowDialog from the Dialog<MessageDialogButton> base. The constructor turns the flags into
 * captioned button models and picks the one matching the default answer as FocusedButton. The
 * AcceptAnswer command closes the dialog with the pressed button. The base constructor is told
 * whether Cancel is among the answers, and ForceClose records Cancel as the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVLAREL.ZenneVel.UI.Dialogs.Base;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;

namespace EVLAREL.ZenneVel.UI.Dialogs.Messages;

public partial class MessageDialogViewModel : Dialog<MessageDialogButton>
{
    #region Свойства

    /// <summary>
    /// Выводимое в диалоге сообщение
    /// </summary>
    public string Message { get; }

    /// <summary>
    /// Иконка диалога
    /// </summary>
    public string Icon { get; }

    /// <summary>
    /// Кнопки с ответами для диалога
    /// </summary>
    public List<MessageDialogButtonViewModel> Answers { get; }

    /// <summary>
    /// Кнопка, на которой должен находится фокус при открытии диалога
    /// </summary>
    public MessageDialogButtonViewModel FocusedButton { get;}

    #endregion

    // Публичный конструктор предназначен только для работы Дизайнера.
    // Не предназначен для работы с классом, для этого используйте один из методов с типом возвращаемого результата Task<...>
    public MessageDialogViewModel()
        : this(
            "Тестовое сообщение для дизайнера", 
            "Диалог", 
            MessageDialogIcon.Question,
            MessageDialogButtons.YesCancel,
            MessageDialogButton.Yes)
    {
        // The chained private constructor has already built the sample instance before this check
        // throws outside design mode.
        if (!Design.IsDesignMode)
        {
            throw new InvalidOperationException("Публичный конструктор создан в целях корректной работы дизайнера. Для работы с классом используйте статические методы Show.");
        }
    }

    private MessageDialogViewModel(
        string message, 
        string title, 
        MessageDialogIcon icon, 
        MessageDialogButtons answers, 
        MessageDialogButton defaultAnswer = MessageDialogButton.None) 
        : base(title, CheckCanUserForceCloseDialog(answers))
    {
        // Show accepts a nullable text, so null, empty or whitespace text is rejected here with
        // ArgumentException.
        if (string.IsNullOrWhiteSpace(message))
        {
            throw new ArgumentException("Сообщение не может быть пустым", nameof(message));   
        }
        Message = message;
        // The icon is kept as its enum name, so MessageDialogIcon.Error becomes "Error".
        Icon = icon.ToString();
        // Enum.GetValues returns the values sorted by numeric value, so buttons appear in that
        // order whatever order the flags were combined in. A value is kept when its bit overlaps
        // the requested set, and None is dropped explicitly. Values without a caption in the
        // switch show their enum name.
        Answers = Enum.GetValues<MessageDialogButton>()
            .Where(b => ((int)answers & (int)b) > 0 && b != MessageDialogButton.None)
            .Select(b => new MessageDialogButtonViewModel()
            {
                Name = b switch
                {
                    MessageDialogButton.Ok => "OK",
                    MessageDialogButton.Yes => "Да",
                    MessageDialogButton.No => "Нет",
                    MessageDialogButton.Cancel => "Отмена",
                    _ => b.ToString()
                },
                Button = b
            })
            .ToList();

        // This is null when defaultAnswer is None or is not among the requested buttons.
        FocusedButton = Answers.FirstOrDefault(p => p.Button == defaultAnswer);
    }

    /// <summary>
    /// The toolkit generates an AcceptAnswerCommand property from this method. Its parameter must
    /// be a MessageDialogButton; any other value, including null, throws ArgumentNullException.
    /// </summary>
    [RelayCommand]
    private void AcceptAnswer(object? param)
    {
        var accept = param is MessageDialogButton button ? button : throw new ArgumentNullException(nameof(param));
        Close(accept);
    }

    protected override void ForceClose()
    {
        // Cancel is stored before the base runs, so a forced close reports Cancel rather than any
        // earlier value of the field.
        _dialogResult = MessageDialogButton.Cancel;
        base.ForceClose();
    }

    #region  Вспомогательные

    private static bool CheckCanUserForceCloseDialog(MessageDialogButtons answers)
    {
        // MessageDialogButton.Cancel is cast into the flags enum, so this check depends on both
        // enums using the same bit for Cancel. With answers set to Ok alone, the result is false.
        return answers.HasFlag((MessageDialogButtons)MessageDialogButton.Cancel);
    }

    #endregion

    #region Методы создания и отображения

    /// <summary>
        /// Создаёт и отображает сообщение
        /// </summary>
        /// <param name="text">Текст сообщения</param>
        /// <param name="title">Заголовок сообщения</param>
        /// <param name="icon">Иконка сообщения</param>
        /// <param name="answers">Предлагаемые кнопки для ответа сообщения</param>
        /// <param name="defaultAnswer">Ответ по умолчанию</param>
        /// <returns>Ответ пользователя</returns>
        public static async Task<MessageDialogButton> Show(
        string? text, string? title, 
        MessageDialogIcon icon,
        MessageDialogButtons answers,
        MessageDialogButton defaultAnswer = MessageDialogButton.None)
    {
        var model = new MessageDialogViewModel(
            text, title, 
            icon, answers, 
            defaultAnswer);
        // The awaited result is the button passed to Close, or Cancel after a forced close.
        return await model.ShowDialog();
    }

    /// <summary>
    /// Only an OK button is offered, and a null title falls back to the error caption. The answer
    /// is discarded.
    /// </summary>
    public static async Task ShowError(string text, string? title = null)
    {
        var model = new MessageDialogViewModel(
            text, title ?? "Ошибка",
            MessageDialogIcon.Error, MessageDialogButtons.Ok);
        await model.ShowDialog();
    }
    
    /// <summary>
    /// Unlike the error and success variants, this requires a title and supplies no default.
    /// </summary>
    public static async Task ShowInfo(string text, string title)
    {
        var model = new MessageDialogViewModel(
            text, title,
            MessageDialogIcon.Info, MessageDialogButtons.Ok);
        await model.ShowDialog();
    }
    
    public static async Task ShowSuccess(string text, string? title = null)
    {
        var model = new MessageDialogViewModel(
            text, title ?? "Успешно",
            MessageDialogIcon.Success, MessageDialogButtons.Ok);
        await model.ShowDialog();
    }
    
    /// <summary>
    /// Cancel is the default focus, so pressing Enter straight away does not confirm the deletion.
    /// </summary>
    public static async Task<bool> ShowConfirmDelete(
        string question,
        string? title = null,
        MessageDialogIcon icon = MessageDialogIcon.Question,
        MessageDialogButtons answers = MessageDialogButtons.YesCancel,
        MessageDialogButton defaultAnswer = MessageDialogButton.Cancel)
    {
        var model = new MessageDialogViewModel(
            question, title ?? "Подтверждение удаления",
            icon, answers, defaultAnswer);
        var answer = await model.ShowDialog();
        // Only Yes counts as consent. Cancel, a forced close or any other button gives false.
        return answer == MessageDialogButton.Yes;
    }

    #endregion
}
