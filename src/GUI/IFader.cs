using System;

namespace GUI
{
    /// <summary>
    /// Screen cover used around scene switches: FadeOut covers the screen and calls back once it
    /// is covered, FadeIn uncovers it.
    /// </summary>
    public interface IFader
    {
        void FadeIn();

        void FadeOut(Action callback);
    }
}
