/*
 * Lists the states of a module's lifecycle, with NULL at zero.
 */
namespace pelmeNex
{
    public enum MODULESTATE
    {
        NULL = 0,
        INIT = 1,
        RUN = 2,
        PAUSE = 3,
        STOP = 4,
        CLEAR = 5,
    }
}
