namespace com.selsatix.phonics.DataBase
{
    /// <summary>
    /// Shared column names. Every nested Columns class in UserAction inherits _ID and _COUNT from
    /// here.
    /// </summary>
    public abstract class BaseColumns
    {
        public const string _ID = "_id";

        /**
         * The count of rows in a directory.
         *
         * <P>Type: INTEGER</P>
         */
        public const string _COUNT = "_count";
    }
}
