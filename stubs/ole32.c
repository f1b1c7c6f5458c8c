/* Stand-in for Windows' ole32.dll: RegisterDragDrop keeps the drop target of a window, and
   DeliverDrop plays the part of OLE that hands files released over that window to its target,
   calling the target's DragEnter, then Drop, through its COM vtable. ReleaseStgMedium releases
   the medium that a data object handed out. */
#include <stdint.h>
#include <stdlib.h>

#define DROPEFFECT_COPY 1
#define E_OUTOFMEMORY ((int32_t)0x8007000E)
#define DRAGDROP_E_NOTREGISTERED ((int32_t)0x80040100)

typedef struct { int32_t x, y; } POINTL;
typedef struct DropTarget DropTarget;
typedef struct {
    int32_t (*QueryInterface)(DropTarget *self, const void *iid, void **object);
    uint32_t (*AddRef)(DropTarget *self);
    uint32_t (*Release)(DropTarget *self);
    int32_t (*DragEnter)(DropTarget *self, void *dataObject, uint32_t keyState, POINTL pt, uint32_t *effect);
    int32_t (*DragOver)(DropTarget *self, uint32_t keyState, POINTL pt, uint32_t *effect);
    int32_t (*DragLeave)(DropTarget *self);
    int32_t (*Drop)(DropTarget *self, void *dataObject, uint32_t keyState, POINTL pt, uint32_t *effect);
} DropTargetVtbl;
struct DropTarget { const DropTargetVtbl *vtbl; };

typedef struct Unknown Unknown;
typedef struct {
    int32_t (*QueryInterface)(Unknown *self, const void *iid, void **object);
    uint32_t (*AddRef)(Unknown *self);
    uint32_t (*Release)(Unknown *self);
} UnknownVtbl;
struct Unknown { const UnknownVtbl *vtbl; };

/* ComTypes.STGMEDIUM as Mono marshals it: the release owner comes first. */
typedef struct {
    Unknown *pUnkForRelease;
    uint32_t tymed;
    void *hGlobal;
} STGMEDIUM;

typedef struct Registration {
    void *hwnd;
    DropTarget *target;
    struct Registration *next;
} Registration;

static Registration *registrations;

int32_t RegisterDragDrop(void *hwnd, DropTarget *target)
{
    Registration *registration = malloc(sizeof *registration);
    if (registration == NULL)
        return E_OUTOFMEMORY;
    target->vtbl->AddRef(target);
    registration->hwnd = hwnd;
    registration->target = target;
    registration->next = registrations;
    registrations = registration;
    return 0;
}

/* dataObject is the IDataObject that holds the dropped files; x, y the point of release. */
int32_t DeliverDrop(void *hwnd, void *dataObject, int32_t x, int32_t y)
{
    Registration *registration = registrations;
    while (registration != NULL && registration->hwnd != hwnd)
        registration = registration->next;
    if (registration == NULL)
        return DRAGDROP_E_NOTREGISTERED;

    DropTarget *target = registration->target;
    POINTL pt = { x, y };
    uint32_t effect = DROPEFFECT_COPY;
    target->vtbl->DragEnter(target, dataObject, 0, pt, &effect);
    return target->vtbl->Drop(target, dataObject, 0, pt, &effect);
}

/* The global memory is freed, unless the source keeps it and names a release owner: then only
   the owner is released. The block was allocated with malloc (Marshal.AllocHGlobal). */
void ReleaseStgMedium(STGMEDIUM *medium)
{
    if (medium->pUnkForRelease != NULL)
        medium->pUnkForRelease->vtbl->Release(medium->pUnkForRelease);
    else
        free(medium->hGlobal);
}
