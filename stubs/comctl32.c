/*
 * Stand-in for the drag-image functions of Windows' comctl32.dll, which these machines lack.
 * Built into libcomctl32.so; Mono finds it through LD_LIBRARY_PATH. It is a renderer's place:
 * these functions draw nothing and report success, so a drag runs without an image under the
 * cursor.
 */
int ImageList_BeginDrag(void *himlTrack, int iTrack, int dxHotspot, int dyHotspot)
{
	return 1;
}

int ImageList_DragShowNolock(int fShow)
{
	return 1;
}

void ImageList_EndDrag(void)
{
}
