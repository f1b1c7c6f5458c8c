/* Stand-in for Windows' shell32.dll: DragQueryFileW on a DROPFILES block (pFiles, pt, fNC,
   fWide; then each path in UTF-16 ending in a NUL, one more NUL after the last). */
#include <stdint.h>

typedef struct {
    uint32_t pFiles;
    int32_t x, y;
    int32_t fNC;
    int32_t fWide;
} DROPFILES;

/* Index 0xFFFFFFFF gives the count of files; otherwise the path of file iFile is copied, at most
   cch characters with its NUL, and the count of characters copied is returned (0 past the end). */
uint32_t DragQueryFileW(void *hDrop, uint32_t iFile, uint16_t *lpszFile, uint32_t cch)
{
    const DROPFILES *dropFiles = hDrop;
    const uint16_t *path = (const uint16_t *)((const char *)hDrop + dropFiles->pFiles);
    uint32_t index = 0;
    for (; *path != 0; index++) {
        uint32_t length = 0;
        while (path[length] != 0)
            length++;
        if (index == iFile) {
            if (cch == 0)
                return 0;
            uint32_t copied = length < cch ? length : cch - 1;
            for (uint32_t i = 0; i < copied; i++)
                lpszFile[i] = path[i];
            lpszFile[copied] = 0;
            return copied;
        }
        path += length + 1;
    }
    return iFile == 0xFFFFFFFF ? index : 0;
}
