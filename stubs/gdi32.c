/* Stand-in for the GDI32 display device: GetDeviceCaps answers HORZSIZE and HORZRES for a
   nominal screen 340 mm and 1280 pixels wide. Built into the output folder as libGDI32.so. */
int GetDeviceCaps(void *hdc, int index)
{
    switch (index)
    {
    case 4: return 340;   /* HORZSIZE, millimeters */
    case 8: return 1280;  /* HORZRES, pixels */
    default: return 0;
    }
}
