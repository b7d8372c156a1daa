/*
 * Page state enum: Fechada is zero and Aberta is one.
 */
namespace CyleRa.Pages
{
    public enum PageStateEnum
    {
        Fechada = 0,
        Aberta,
    }
}
