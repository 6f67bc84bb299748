/*
 * Exercises the game field's cell grid with real field objects: opening 10-by-10 territories,
 * stamping and freeing building cells, placement checks, moving and relocating a building, linking
 * neighbouring fences, and finding a unit path around a fence wall. Test buildings come from small
 * XML library items. Lib registers each of them once in the shared library singleton and returns
 * the same item on later calls, so tests in one run share them. NewField prepares Directions and
 * the open_territory item, then builds a fresh field with OnCreate(80, 100), so grid state never
 * carries over between tests.
 */
using System.Collections.Generic;
using System.Xml;
using Assets.Scripts.Pathfinding.NS;
using Loader.Processes;
using UnityEngine;
using Xunit;

namespace GameTests
{
    [Collection("UnityRunner")]
    public class FieldTests
    {
        /// <summary>
        /// Looks the id up first so that repeated calls return the registered item instead of
        /// adding a duplicate. On a miss it parses the XML, makes the prototype its own
        /// most-parent, links prototype and item both ways, fills parents and children, and then
        /// registers the item.
        /// </summary>
        private static LibraryItem Lib(string id, string xml)
        {
            LibraryItem item = Library.LibraryContainer.Instance.GetItemById(id);
            if (item == null)
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                var proto = new InitializeLibraryProcess.ProtoLibraryItem(doc.DocumentElement);
                proto.mostParent = proto;
                item = new LibraryItem(proto);
                proto.libraryItem = item;
                item.FillParentsAndChild();
                Library.LibraryContainer.Instance.AddItem(item);
            }
            return item;
        }

        private static LibraryItem Hut
        {
            get { return Lib("test_hut_l01", "<item id='test_hut_l01' most_parent_id='test_hut_l01' class_id='Building'><building sizex='3' sizey='3' hp='100'/></item>"); }
        }

        private static LibraryItem Totem
        {
            get { return Lib("test_totem_l01", "<item id='test_totem_l01' most_parent_id='test_totem_l01' class_id='Building'><building sizex='1' sizey='1' hp='100'/></item>"); }
        }

        /// <summary>
        /// Class id Fence makes AddBuilding return a BuildingFence, which the fence test casts to.
        /// </summary>
        private static LibraryItem Fence
        {
            get { return Lib("test_fence_l01", "<item id='test_fence_l01' most_parent_id='test_fence_l01' class_id='Fence'><building sizex='1' sizey='1' hp='50'/></item>"); }
        }

        private static GameField NewField()
        {
            Directions.Init();
            Lib("open_territory", "<item id='open_territory' class_id='OpenTerritory'/>");
            var field = new GameObject("field").AddComponent<GameField>();
            field.OnCreate(80, 100);
            return field;
        }

        [Fact]
        public void TerritoriesOpenOnceAndCoverTenByTenCells()
        {
            var field = NewField();
            Assert.Equal(0, field.numOfOpenTerritories);
            // Only the first call opens anything: the second starts inside the first block and the
            // third lies off the field, so the count stays 1.
            field.OpenTerritory(1, 10, 20);
            field.OpenTerritory(2, 15, 25);
            field.OpenTerritory(3, -10, 0);
            Assert.Equal(1, field.numOfOpenTerritories);
            // The block from (10, 20) covers x 10..19 and y 20..29: (19, 29) is its last cell and
            // (20, 29) lies just past it.
            Assert.True(field.GetTerritoryAt(19, 29).isOpen);
            Assert.Equal(1, field.GetTerritoryAt(19, 29).oid);
            Assert.False(field.GetTerritoryAt(20, 29).isOpen);
            // x 80 is past the field's width of 80, so there is no territory there.
            Assert.Null(field.GetTerritoryAt(80, 0));
        }

        [Fact]
        public void PlacingOccupiesCellsAndRemovingFreesThem()
        {
            var field = NewField();
            field.OpenTerritory(1, 0, 0);
            // The 3-by-3 hut at (2, 2) covers cells 2..4 on both axes.
            BaseBuilding hut = field.AddBuilding(Hut, 10001, 2, 2);

            Assert.Same(hut, field.GetBuildingAt(4, 4));
            Assert.Same(hut, field.GetBuildingByOid(10001));
            Assert.Same(hut, field.GetBuildingAt(5, 3)); // the margin cell next to it
            Assert.Null(field.GetBuildingAt(6, 3));
            Assert.Equal(1, field.CountOfBuildingsById("test_hut_l01"));

            // The trailing false makes a preview at (4, 4) that is checked against the grid but
            // stamps no cells.
            BaseBuilding preview = field.AddBuilding(Hut, 0, 4, 4, false);
            Assert.False(field.CanPlaceFieldObject(preview)); // overlaps the hut
            preview.positionIso = new IsoPoint(5, 2);
            // At (5, 2) the preview fits, even though GetBuildingAt(5, 3) reports the hut, so that
            // margin cell does not block placement.
            Assert.True(field.CanPlaceFieldObject(preview));
            preview.positionIso = new IsoPoint(8, 2);
            // A 3-wide preview at x 8 reaches x 10, past territory 1's x 0..9.
            Assert.False(field.CanPlaceFieldObject(preview)); // runs into closed territory
            preview.positionIso = new IsoPoint(-1, 2);
            Assert.False(field.CanPlaceFieldObject(preview)); // off the field
            Assert.Null(field.GetBuildingAt(8, 2)); // a preview takes no cells

            field.RemoveBuilding(hut);
            Assert.Null(field.GetBuildingAt(4, 4));
            Assert.Null(field.GetBuildingByOid(10001));
            preview.positionIso = new IsoPoint(4, 4);
            // Once the hut is removed, the cells it covered accept the preview.
            Assert.True(field.CanPlaceFieldObject(preview));
            field.RemoveBuilding(preview);
        }

        [Fact]
        public void MovedBuildingIsRestampedAndFindsAFreeArea()
        {
            var field = NewField();
            field.OpenTerritory(1, 0, 0);
            // The two territories together open x 0..19 and y 0..9.
            field.OpenTerritory(2, 10, 0);
            BaseBuilding hut = field.AddBuilding(Hut, 10001, 0, 0);

            hut.positionIso = new IsoPoint(12, 5); // dragged: its own old cells don't block it
            Assert.True(field.CanPlaceFieldObject(hut));
            // The old cells still answer for the hut until the mask is refreshed.
            Assert.Same(hut, field.GetBuildingAt(1, 1));
            // Clearing with false and then stamping with true moves the stamp: afterwards (1, 1)
            // is free and (13, 6) holds the hut.
            field.RefreshFieldMask(hut, false);
            field.RefreshFieldMask(hut, true);
            Assert.Null(field.GetBuildingAt(1, 1));
            Assert.Same(hut, field.GetBuildingAt(13, 6));

            BaseBuilding other = field.AddBuilding(Hut, 0, 12, 5, false);
            // Asked to place a second hut near the occupied (13, 6), the field moves the preview
            // to a spot where the next line finds it placeable.
            field.findFreeAreaForBuilding(other, new IsoPoint(13, 6));
            Assert.True(field.CanPlaceFieldObject(other));
            // A world point at the centre of cell (13, 6) maps back to the hut.
            Assert.Same(hut, field.GetBuildingByWorldCoords(IsoMath.isoToWorld2(13.5f, 6.5f)));
        }

        [Fact]
        public void FencesSideBySideAreLinked()
        {
            var field = NewField();
            field.OpenTerritory(1, 0, 0);
            var a = (BuildingFence)field.AddBuilding(Fence, 10001, 5, 5);
            // A lone fence has no next direction.
            Assert.Null(a.GetNextDirection());
            field.AddBuilding(Fence, 10002, 6, 5);
            // A fence placed one cell along x from it links the first one in direction NW.
            Assert.Same(Direction.NW, a.GetNextDirection());
            field.RemoveBuilding(field.GetBuildingByOid(10002));
            // Removing the neighbour drops the link.
            Assert.Null(a.GetNextDirection());
        }

        [Fact]
        public void PathGoesAroundAFenceWallToTheTarget()
        {
            var field = NewField();
            BaseBuilding totem = field.AddBuilding(Totem, 1, 40, 19);
            var wall = new HashSet<IsoPoint>();
            // Seven fences at x 30, y 16..22, with oids 116..122, block the straight line from the
            // unit at (20, 19) to the totem at (40, 19).
            for (int y = 16; y <= 22; y++)
            {
                field.AddBuilding(Fence, 100 + y, 30, y);
                wall.Add(new IsoPoint(30, y));
            }
            LibraryItem gruntItem = Lib("test_grunt_l01", "<item id='test_grunt_l01' most_parent_id='test_grunt_l01' class_id='Unit'><unit hp='50' dps='5' speed='20' distance='1' unit_type='Ground'/></item>");
            BaseUnit unit = GameFactory.Instance.PopUnit(gruntItem);
            unit.positionIso = new IsoPoint(20, 19);
            unit.target = new TargetForUnit(totem, new IsoPoint(40, 19));

            // Clears the shared path finder before searching.
            PathFinder.instance.Clear();
            PathID id = PathFinder.instance.FindPathForUnit(unit, field);
            Assert.NotEqual(PathID.EMPTY, id);

            var path = new List<GridNode>();
            // A null argument yields the first node, each node yields the next one, and null ends
            // the path.
            for (GridNode node = PathFinder.instance.GetNextPathNode(id, null); node != null; node = PathFinder.instance.GetNextPathNode(id, node))
            {
                path.Add(node);
            }
            Assert.Equal(20, path[0].x);
            Assert.Equal(19, path[0].y);
            // Every step moves at most one cell on each axis and never enters a wall cell.
            for (int i = 1; i < path.Count; i++)
            {
                Assert.DoesNotContain(new IsoPoint(path[i].x, path[i].y), wall);
                Assert.True(Mathf.Abs(path[i].x - path[i - 1].x) <= 1 && Mathf.Abs(path[i].y - path[i - 1].y) <= 1);
            }
            GridNode last = path[path.Count - 1];
            // The path ends where the unit, whose distance is 1, can attack the totem, and the
            // target still points at it.
            Assert.True(unit.CanAttackTargetFrom(last.x, last.y));
            Assert.Same(totem, unit.target.building);
        }
    }
}
