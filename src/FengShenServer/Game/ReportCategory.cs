/*
 * Five report categories as string codes "0" to "4", in declaration order.
 */
namespace FengShenServer.Game
{
    public sealed class ReportCategory
    {
        public const string 内政 = "0";
        public const string 军事 = "1";
        public const string 贸易 = "2";
        public const string 外交 = "3";
        public const string 其他 = "4";
    }
}
