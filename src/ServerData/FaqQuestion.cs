/*
 * Holds one FAQ entry as a ServerDataEntry keyed by id: a sort order, the question and the answer.
 * The order lives in an IntEx helper reached through Order, which has a private setter. Entries
 * are built by copying another entry with the same id, from a JSON hash, or from explicit values.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Question and answer of the FAQ window.
    /// </summary>
    public class FaqQuestion : ServerDataEntry
    {
        internal readonly Storage Storage;
        private readonly IntEx Order_countable_helper__ = IntEx.Create();
        internal readonly string Question;
        internal readonly string Answer;

        internal FaqQuestion(FaqQuestion other)
            : base(other.Id)
        {
            Storage = other.Storage;
            Order_countable_helper__.Val = other.Order_countable_helper__.Val;
            Question = other.Question;
            Answer = other.Answer;
        }

        internal FaqQuestion(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            // Order is read with JsonUtils.JsonGetInt straight from the hash and defaults to 0, so
            // all entries with no order share 0.
            Order_countable_helper__.Val = JsonUtils.JsonGetInt("order", hash, 0);
            getValues.Get(out Question, "question", string.Empty);
            getValues.Get(out Answer, "answer", string.Empty);
        }

        internal FaqQuestion(
            Storage storage,
            int id,
            int Order_,
            string Question_,
            string Answer_)
            : base(id)
        {
            Storage = storage;
            // Set through the property so the value goes into this entry's own helper.
            Order = Order_;
            Question = Question_;
            Answer = Answer_;
        }

        internal int Order
        {
            get { return Order_countable_helper__.Val; }
            private set { Order_countable_helper__.Val = value; }
        }

        public override string ToString()
        {
            return string.Format("Order={0}, Question={1}, Answer={2}"
                , Utils.ToString(Order)
                , Utils.ToString(Question)
                , Utils.ToString(Answer)
                );
        }
    }
}
