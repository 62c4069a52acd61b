/* Stand-in for user32.dll's ShowWindow: there is no window here, so it only keeps the
   console window's state and answers, as Windows does, whether it was visible before. */
#define SW_HIDE 0

static int visible = 1;

int ShowWindow(void *hWnd, int nCmdShow)
{
    int wasVisible = visible;
    if (hWnd == 0)
        return 0;
    visible = nCmdShow != SW_HIDE;
    return wasVisible;
}
