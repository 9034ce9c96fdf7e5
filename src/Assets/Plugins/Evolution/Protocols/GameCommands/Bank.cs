namespace Evolution.Protocols.Game
{
    /// <summary>Запрос данных о ценах от банка</summary>
    sealed class AskForBankPrices : Command
    {
        public AskForBankPrices()
        {

        }
    }
    /// <summary>Успешный ответ от банка</summary>
    sealed class BankPricesAnswerSuccess : Command
    {
        public BankPricesAnswerSuccess()
        {

        }
    }
    /// <summary>Неудачный ответ от банка</summary>
    sealed class BankPricesAnswerFail : Command
    {
        public BankPricesAnswerFail()
        {

        }
    }
}
