/*
 * Named integer IDs for the debug console's windows, numbered consecutively from 1 to 11; no
 * constant here takes the value 0.
 */
namespace PrinoVio
{
/// <summary>
/// 调试窗体ID, 0为消息框
/// </summary>
public static class RenderWindowType
{
    public const int Main = 1;
    public const int RenderWindow_1 = 2;
    public const int RenderWindow_2 = 3;
    public const int RenderWindow_3 = 4;
    public const int RenderWindow_4 = 5;
    public const int RenderWindow_5 = 6;
    public const int Debug = 7;
    public const int Tutorial = 8;
    public const int ObjectCache = 9;
    public const int BattleReplay = 10;
    public const int ModuleState = 11;
}
}
