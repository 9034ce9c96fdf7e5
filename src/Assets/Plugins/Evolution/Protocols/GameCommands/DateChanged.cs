/*
 * Carries a single DateTime, stored once in the readonly Date field.
 */
using System;

    public class DateChanged : Evolution.Protocols.Command
    {
        public readonly DateTime Date;

        public DateChanged(DateTime date)
        {
            this.Date = date;
        }
    }
