using System.Collections.Generic;
using Horizon.PathFinding;

/// <summary>
/// Writes the example's map under Application.dataPath with MapFileStorage, as a map editor would:
/// grids 1 (x 0..20) and 2 (x 20..40), both z 0..20 in cells of 2; a wall of blocked cells at
/// x 10..12 in grid 1 with a gap at z 16..18; a hole (no cell) at x 0..2, z 18..20 in grid 1; a
/// raised cell in each grid; portal mesh 1 with portals 1, 3 in grid 1 and 2, 4 in grid 2; point
/// net 1, a ring of four waypoints in grid 2.
/// </summary>
public static class ExampleMap
{
    public static void Save()
    {
        SaveGrid(1, 0, true);
        SaveGrid(2, 20, false);

        PortalMeshData mesh = new PortalMeshData();
        mesh.id = 1;
        float[,] portals = { { 19, 5 }, { 21, 5 }, { 19, 15 }, { 21, 15 } };
        for (int i = 0; i < 4; i++)
        {
            mesh.portalDataList.Add(new PortalData { id = i + 1, position = new Vector3(portals[i, 0], 0, portals[i, 1]) });
        }
        MapFileStorage.SavePortalLineData(mesh);

        PointNetData net = new PointNetData();
        net.id = 1;
        float[,] points = { { 25, 3 }, { 35, 3 }, { 35, 13 }, { 25, 13 } };
        for (short i = 0; i < 4; i++)
        {
            WayPointData point = new WayPointData { id = (short)(i + 1), position = new Vector3(points[i, 0], 0, points[i, 1]) };
            point.neighbors.Add((short)((i + 3) % 4 + 1));
            point.neighbors.Add((short)((i + 1) % 4 + 1));
            net.pointList.Add(point);
        }
        MapFileStorage.SavePointNetData(net);
    }

    static void SaveGrid(short id, float x, bool wall)
    {
        GridData grid = new GridData { id = id, positionInWorld = new Vector3(x, 0, 0), precisionX = 10, precisionZ = 10, cellPrecision = 4, cellHalfLength = 1, height = 0, heightTop = 20, heightBottom = -5 };
        for (short i = 0; i < 10; i++)
        {
            for (short j = 0; j < 10; j++)
            {
                if (IsHole(wall, i, j))
                {
                    continue;
                }
                CellData cell = new CellData { indexXInGrid = i, indexZInGrid = j, isBlocked = IsBlocked(wall, i, j) };
                // Side bit k is open to each existing, unblocked neighbour in direction k.
                for (int k = 0; k < 8; k++)
                {
                    int index = k < 4 ? k : k + 1;
                    int ni = i + index % 3 - 1, nj = j + index / 3 - 1;
                    if (ni >= 0 && nj >= 0 && ni < 10 && nj < 10 && !IsBlocked(wall, ni, nj) && !IsHole(wall, ni, nj))
                    {
                        cell.neighbors |= (byte)(1 << k);
                    }
                }
                if (i == 1 && j == 1)
                {
                    for (short key = 0; key < 16; key++)
                    {
                        cell.hightDic.Add(key, 0.25f);
                    }
                }
                grid.cellList.Add(cell);
            }
        }
        MapFileStorage.SaveGridData(grid);
    }

    static bool IsBlocked(bool wall, int i, int j)
    {
        return wall && i == 5 && j != 8;
    }

    static bool IsHole(bool wall, int i, int j)
    {
        return wall && i == 0 && j == 9;
    }
}
