/*
 * Finds and caches grid paths that bring a unit to a cell it can attack its target from. It uses a
 * best-first search whose priority is the route cost so far plus a distance estimate to the target
 * point. A single PathFinder holds three shared tables: finished paths and retargets, both keyed
 * by PathID, and the fences chosen for attack, which are cheaper to walk through. FindPathForUnit
 * searches on a fresh PathGridNS, then may switch the unit's target to a blocking building and
 * recurse, or cut the path where a closer target appears. GetNextPathNode then steps along a
 * cached path.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Pathfinding.NS
{
  /// <summary>
  /// Key for the path and retarget tables: the unit's library id plus the start and finish cells.
  /// As a struct without its own Equals, it compares by all five fields.
  /// </summary>
  public struct PathID
  {
    /// <summary>
    /// Returned by FindPathForUnit when the unit has no target or the search stops without reaching
    /// an attack cell.
    /// </summary>
    static public readonly PathID EMPTY = new PathID(string.Empty, 0, 0, 0, 0);

    public readonly string unitLibId;
    public readonly int startX;
    public readonly int startY;
    public readonly int finishX;
    public readonly int finishY;

    public PathID(string unitLibId, int startX, int startY, int finishX, int finishY)
    {
      this.unitLibId = unitLibId;
      this.startX = startX;
      this.startY = startY;
      this.finishX = finishX;
      this.finishY = finishY;
    }
  }

  /// <summary>
  /// Process-wide path service; the constructor and the instance getter together allow only one
  /// object.
  /// </summary>
  public class PathFinder
  {
    static private PathFinder _instance;
    /// <summary>
    /// Paths are stored target-first: index 0 is the attack cell, and the last item is the unit's
    /// start cell.
    /// </summary>
    private Dictionary<PathID, List<GridNode>> _pathCache;
    /// <summary>
    /// Maps a PathID whose route was blocked to the replacement target chosen for it, so a later
    /// request with the same key switches target without searching again.
    /// </summary>
    private Dictionary<PathID, TargetForUnit> _retargets;
    /// <summary>
    /// Fences by oid that attacking units and spiders pay 10 instead of 20 to pass.
    /// </summary>
    private Dictionary<int, BaseBuilding> _fencesSelectedForAttack;

    /// <summary>
    /// Throws when an instance already exists; the first construction registers itself and creates
    /// the tables through Clear.
    /// </summary>
    public PathFinder()
    {
      if (_instance == null)
      {
        _instance = this;
      }
      else
      {
        throw new UnityException("PathFinder is singleton");
      }

      Clear();
    }
    
    /// <summary>
    /// Creates the instance on first read, so the tables exist before any other member is reached
    /// through it.
    /// </summary>
    static public PathFinder instance
    {
      get
      {
        return _instance == null ? new PathFinder() : _instance;
      }
    }

    /// <summary>
    /// Empties both caches and the fence selection, creating the dictionaries on the first call.
    /// </summary>
    public void Clear()
    {
      ResetCache();

      if (_fencesSelectedForAttack != null)
      {
        _fencesSelectedForAttack.Clear();
      }
      else
      {
        _fencesSelectedForAttack = new Dictionary<int, BaseBuilding>();
      }
    }

    /// <summary>
    /// Drops stored paths and retargets but keeps the fence selection.
    /// </summary>
    public void ResetCache()
    {
      if (_pathCache != null)
      {
        _pathCache.Clear();
      }
      else
      {
        _pathCache = new Dictionary<PathID, List<GridNode>>();
      }
      
      if (_retargets != null)
      {
        _retargets.Clear();
      }
      else
      {
        _retargets = new Dictionary<PathID, TargetForUnit>();
      }
    }

    /// <summary>
    /// A fence already selected is left as is, so repeated calls never throw on a duplicate oid.
    /// </summary>
    public void SelectFenceForAttack(BaseBuilding building)
    {
      if (!_fencesSelectedForAttack.ContainsKey(building.oid))
      {
        _fencesSelectedForAttack.Add(building.oid, building);
      }
    }

    /// <summary>
    /// Steps toward index 0, that is, toward the attack cell; a null currentNode yields the start
    /// cell at the end of the list. Returns null when the id is not cached, when currentNode is the
    /// attack cell at index 0, or when currentNode is not in the list.
    /// </summary>
    public GridNode GetNextPathNode(PathID pathId, GridNode currentNode)
    {
      if (_pathCache.ContainsKey(pathId))
      {
        var nodesList = _pathCache[pathId];

        if (currentNode == null)
        {
          return nodesList[nodesList.Count - 1]; 
        }
        
        var currentNodeIndex = nodesList.IndexOf(currentNode);
        if (currentNodeIndex > 0)
        {
          return nodesList[currentNodeIndex - 1];
        }
      }

      return null;
    }

    /// <summary>
    /// Returns the PathID for the unit's current position and target, or EMPTY when it has no
    /// target or no attack cell is reached; unit.target may be replaced on the way.
    /// </summary>
    public PathID FindPathForUnit(BaseUnit unit, GameField field)
    {
      if (unit.target != null)
      {
        var unitId = unit.libraryItem.id;
        var pathId = new PathID(unitId, unit.positionIso.x, unit.positionIso.y, unit.target.point.x, unit.target.point.y);
        // A key already retargeted switches the unit to the stored target and restarts with the
        // new key.
        if (_retargets.ContainsKey(pathId))
        {
          unit.target = _retargets[pathId];
          return FindPathForUnit(unit, field);
        }
        else if (_pathCache.ContainsKey(pathId))
        {
          // A cached path is reused; for targets other than fences the target is flagged
          // outOfDate.
          if (! (unit.target.building is BuildingFence))
          {
            unit.target.outOfDate = true;
          }
          return pathId;
        }

        // A new grid for each search, so costSoFar and cameFrom from earlier searches never carry
        // over.
        var gridNodesAsuper = new PathGridNS(field);

        //стек очереди - упорядоченный по возрастанию или убыванию cost стек ячеек пути, которые уже
        //проверили (т.е. вычислили) или могут быть проверены на пригодность; причём первая - с максимальным
        //требуемым пути, последняя - с минимальным
        //list = queue + stack (очередь - стек)
        QSortList<PathNode> upSortedQueueStack = new QSortList<PathNode>(delegate(PathNode a, PathNode b)
        {
          // Orders higher cost first and, on equal cost, higher index first, so the cheapest node
          // with the lowest index ends up last.
          if (b.cost < a.cost)
            return -1;
          if (b.cost > a.cost)
            return 1;

          return b.index - a.index;
        });

        //первая ячейка пути - текущая позиция юнита
        var nodeCoordsStart = gridNodesAsuper.GetNodeAt(unit.positionIso.x, unit.positionIso.y);
        // -1 marks an unreached node, and the start is the one node at 0.
        nodeCoordsStart.costSoFar = 0;
        //помещаем её в очередь ячеек для проверки
        upSortedQueueStack.Add(nodeCoordsStart);

        PathNode foundTargetNode = null;
        PathNode node = null;
        PathNode nodeNext = null;
        PathNode nodeToXZ = null;
        Queue<PathNode> queueNodes = null;
        double costCheckedNode = 0.0f;//стоимость пути к печрвой ячейки по очереди
        double costReach = 0.0f;//стоимость перемещения (шаг вперёд) для всех ячеек по очереди
        
        //пока в очереди есть ячейки для проверки
        while (upSortedQueueStack.Count > 0)
        {
          // Sorted each round because the costs of queued nodes may have been lowered since they
          // were added.
          upSortedQueueStack.Sort();
          node = upSortedQueueStack.Pop();

          // The goal is any cell from which the unit can attack, not the target cell itself, so
          // the search stops at the first such node taken.
          if (unit.CanAttackTargetFrom(node.x, node.y))
          {
            foundTargetNode = node;
            break;
          }

          // All eight neighbours are always returned; since IsWalkableAt accepts every cell,
          // buildings only affect the search through their cost.
          queueNodes = gridNodesAsuper.GetNeighbors(node, DiagonalMovement.Always);
          while (queueNodes.Count > 0)
          {
            nodeNext = queueNodes.Dequeue();

            costReach = CalcCost(node, nodeNext, unit.unitType, unit.libraryItem.unit.isWorkerUnit, field);
            costCheckedNode = node.costSoFar + costReach;

            // A node is queued when it is first reached or when a cheaper route to it is found.
            if (nodeNext.costSoFar == -1 || costCheckedNode < nodeNext.costSoFar)
            {
              nodeNext.costSoFar = costCheckedNode;
              // Priority is the route cost plus the SquareWaveDistance estimate to the target
              // point.
              nodeNext.cost = nodeNext.costSoFar + MathUtil.SquareWaveDistance(unit.target.point.x, unit.target.point.y, nodeNext.x, nodeNext.y);
              nodeNext.cameFrom = node;
              upSortedQueueStack.Add(nodeNext);
            }
          }

          //если юнит - паук, прыгать через заборы
          if (unit.libraryItem.mostParent != null && unit.libraryItem.mostParent.id == "spider_l01")
          {
            // Jumps land two cells away, over a fence origin, and are priced by
            // CalcCostSpiderJump.
            queueNodes = gridNodesAsuper.GetPossibleJumps(node, field);

            while (queueNodes.Count > 0)
            {
              nodeNext = queueNodes.Dequeue();

              costReach = CalcCostSpiderJump(node, nodeNext, unit, field);
              costCheckedNode = node.costSoFar + costReach;

              if (nodeNext.costSoFar == -1 || costCheckedNode < nodeNext.costSoFar)
              {
                nodeNext.costSoFar = costCheckedNode;
                nodeNext.cost = nodeNext.costSoFar + MathUtil.SquareWaveDistance(unit.target.point.x, unit.target.point.y, nodeNext.x, nodeNext.y);
                nodeNext.cameFrom = node;
                upSortedQueueStack.Add(nodeNext);
              }
            }
          }
        }

        if (foundTargetNode != null)
        {
          //восстанавливаем путь юнита
          List<GridNode> path = new List<GridNode>();

          // Following cameFrom back from the attack cell makes the list target-first, ending at
          // the start cell.
          path.Add(foundTargetNode);
          for (nodeNext = foundTargetNode.cameFrom; nodeNext != null; nodeNext = nodeNext.cameFrom)
          {
            path.Add(nodeNext);
          }

          if (foundTargetNode != nodeCoordsStart)
          {
            path.Add(nodeCoordsStart);
          }
          
          GridNode workerTarget = null;
          // Scans from the step after the start toward the target. CalcCost with no previous node
          // gives 1 for a free cell and 10 or 20 for a building cell, so any value over 2 marks
          // the first obstruction on the route.
          for (int i = path.Count - 2; i >= 0; i--)
          {
            nodeToXZ = path[i] as PathNode;

            if (CalcCost(null, nodeToXZ, unit.unitType, unit.libraryItem.unit.isWorkerUnit, field) > 2.0f)
            {
              workerTarget = nodeToXZ;
              if (nodeToXZ.cameFrom != null)
              {
                // The new target is the building on that cell, attacked from the route cell just
                // before it.
                unit.target = new TargetForUnit(field.GetBuildingAt(workerTarget.x, workerTarget.y), new IsoPoint(nodeToXZ.cameFrom.x, nodeToXZ.cameFrom.y, 0));
              }
              else
              {
                unit.target = new TargetForUnit(field.GetBuildingAt(workerTarget.x, workerTarget.y), new IsoPoint(workerTarget.x, workerTarget.y, 0));
              }
              // A fence picked this way is marked, so later searches price it at 10.
              if (unit.target.building is BuildingFence && !_fencesSelectedForAttack.ContainsKey(unit.target.building.oid))
              {
                _fencesSelectedForAttack.Add(unit.target.building.oid, unit.target.building);
              }
              if (_pathCache.ContainsKey(pathId))
              {
                _pathCache.Remove(pathId);
              }
              // Stored before recursing, so repeated requests with the old key jump straight to
              // the new target; the recursive call searches under the new key.
              _retargets.Add(pathId, unit.target);
              return FindPathForUnit(unit, field);
            }
          }

          // For attacking units whose target is not a fence, the path is cut at the first cell
          // where another target is nearer than the current one.
          if (!unit.libraryItem.unit.isWorkerUnit && !(unit.target.building is BuildingFence))
          {
            var newPath = new List<GridNode>();
            GridNode t = null;
            //обновление цели юнита
            for (int i = path.Count - 1; i >= 0; i--)
            {
              // Example: path [T, A, B, S] is walked S, B, A, T. If at B the closest target is
              // nearer than the current one, newPath is [S, B], reversed to [B, S] so it stays
              // target-first, and the target is flagged outOfDate.
              t = path[i];
              newPath.Add(t);
              var tPos = new IsoPoint(t.x, t.y, 0);
              var closestTarget = field.FindClosestTargetForUnit(tPos, unit.libraryItem.unit.targetType);
              var one = MathUtil.SqrDistBetweenPointAndPoint(tPos.x, tPos.y, closestTarget.point.x, closestTarget.point.y);
              var two = MathUtil.SqrDistBetweenPointAndPoint(tPos.x, tPos.y, unit.target.point.x, unit.target.point.y);
              if (one < two)
              {
                unit.target.outOfDate = true;
                break;
              }
            }

            newPath.Reverse();
            path = newPath;
          }

          // Stores the path for this key, or overwrites an existing one.
          if (!_pathCache.ContainsKey(pathId))
          {
            _pathCache.Add(pathId, path);
          }
          else
          {
            _pathCache[pathId] = path;
          }

          return pathId;
        }
      }

      return PathID.EMPTY;
    }

    /// <summary>
    /// Cost of entering target. It is 1 on open ground, on a dead building, outside the footprint
    /// or for air units. On a building cell, workers pay 1 for fences and worker houses and 20
    /// otherwise; other units pay 10 for a selected fence and 20 otherwise.
    /// </summary>
    private double CalcCost(PathNode current, PathNode target, LibraryItemComponentUnit.UnitType unitType, bool isWorker, GameField field)
    {
      BaseBuilding building = field.GetBuildingAt(target.x, target.y); //нужно для определения местоположения
      double targetCost = 0.0;

      if (building != null && !building.isDead && unitType != LibraryItemComponentUnit.UnitType.Air)
      {
        if (target.x >= building.positionIso.x && target.x < building.positionIso.x + building.sizeX
           && target.y >= building.positionIso.y && target.y < building.positionIso.y + building.sizeY)
        {
          //если тут здание, не рабочий и не этот юнит - дом рабочих, то это препятствие
          if (isWorker)
          {
            if (building is BuildingFence || building.libraryItem.building.isWorkerHouse)
            {
              targetCost = 1;
            }
            else
            {
              targetCost = 20;
            }
          }
          else
          {
            //если юниты другие
            if (building is BuildingFence && _fencesSelectedForAttack.ContainsKey(building.oid))
            {
              targetCost = 10;
            }
            else
            {
              targetCost = 20;
            }
          }
        }
        else
        {
          targetCost = 1;
        }
      }
      else
      {
        targetCost = 1;
      }
      // A free diagonal step costs about √2, while blocked cells keep their flat cost. Example:
      // (3,3) to (4,4) on open ground gives 1.41421356237; (3,3) to (4,3) gives 1.
      if (current != null && targetCost == 1 && current.x != target.x && current.y != target.y)
        targetCost = 1.41421356237;

      return targetCost;
    }

    /// <summary>
    /// Uses the same footprint test as CalcCost, without the worker and air cases: a fence costs
    /// 20, or 10 once selected; any other building costs 20; open ground costs 1.
    /// </summary>
    private double CalcCostSpiderJump(PathNode currNode, PathNode targNode, BaseUnit unit, GameField field)
    {
      double targetCost = 0;
      BaseBuilding building = field.GetBuildingAt(targNode.x, targNode.y); //нужно для определения местоположения

      if (building != null && !building.isDead)
      {
        if (targNode.x >= building.positionIso.x && targNode.x < building.positionIso.x + building.sizeX
           && targNode.y >= building.positionIso.y && targNode.y < building.positionIso.y + building.sizeY)
        {
          if (building is BuildingFence)
          {
            targetCost = !_fencesSelectedForAttack.ContainsKey(building.oid) ? 20 : 10;
          }
          else
          {
            targetCost = 20;
          }
        }
        else
        {
          targetCost = 1;
        }
      }
      else
      {
        targetCost = 1;
      }
      if (currNode != null && targetCost == 1 && currNode.x != targNode.x && currNode.y != targNode.y)
        targetCost = 1.41421356237;
      // A jump costs 2.5 times the landing price: 2.5 for a straight jump onto open ground and
      // about 3.54 for a diagonal one, against 21 for walking through an unselected fence cell and
      // one step beyond.
      targetCost *= 2.5;
      return targetCost;
    }

    /// <summary>
    /// Search node: cost is the priority, costSoFar is the route cost from the start (-1 when
    /// unreached), and cameFrom is the previous node on the cheapest route.
    /// </summary>
    private class PathNode : GridNode
    {
      public double cost;
      public double costSoFar;
      public PathNode cameFrom;
      public readonly int index;

      public PathNode(int _x, int _y) : base(_x, _y)
      {
        cost = 0.0;
        costSoFar = -1.0;
        cameFrom = null;
        // Tie-break key for the comparator; for example (2, 3) gives 102 + 103 * 300 = 31002.
        index = _x + 100 + (_y + 100) * 300;
      }
    }

    private enum DiagonalMovement
    {
      Never,
      Always,
      OnlyWhenNoObstacles,
      IfAtMostOneObstacle
    };

    /// <summary>
    /// Grid of PathNode objects for one search, each created on first request for its coordinate.
    /// </summary>
    private class PathGridNS
    {
      //отдельная сетка ячеек для пути юнита
      private Dictionary<string, PathNode> _nodesDict;

      private GameField _field;

      public PathGridNS(GameField field)
      {
        _nodesDict = new Dictionary<string, PathNode>();
        _field = field;
      }

      public PathNode GetNodeAt(int x, int y)
      {
        // Keyed by "x:y", so within this grid each coordinate maps to one node and its search
        // state.
        string key = x + ":" + y;
        if (_nodesDict.ContainsKey(key))
        {
          return _nodesDict[key];
        }

        PathNode node = new PathNode(x, y);
        _nodesDict.Add(key, node);
        return node;
      }

      private bool IsFenceAt(int x, int y)
      {
        //этот метод используется для определения наличия заборов
        BaseBuilding building = _field.GetBuildingAt(x, y);
        if (building is BuildingFence && !building.isDead)
        {
          // Only the fence's origin cell, its positionIso, counts here, not the rest of its
          // footprint.
          if (building.positionIso.x == x && building.positionIso.y == y)
          {
            return true;
          }
        }

        return false;
      }

      /// <summary>
      /// Accepts every coordinate; no bounds are applied here.
      /// </summary>
      public bool IsWalkableAt(int x, int y)
      {
        return true;
      }

      //возвращает список всех проходимых ячеек вокруг данного node
      public Queue<PathNode> GetNeighbors(PathNode node, DiagonalMovement diagonalMovement)
      {
        Queue<PathNode> neighbors = new Queue<PathNode>(); //список ячеек вокруг
        int x = node.x, y = node.y;

        bool d0 = false, d1 = false, d2 = false, d3 = false;
        bool d4 = false, d5 = false, d6 = false, d7 = false;

        //1 ходить разрешено только вверх, вниз, влево, вправо
        if (IsWalkableAt(x, y - 1))
        {
          neighbors.Enqueue(GetNodeAt(x, y - 1));
          d0 = true;
        }
        if (IsWalkableAt(x + 1, y))
        {
          neighbors.Enqueue(GetNodeAt(x + 1, y));
          d1 = true;
        }
        if (IsWalkableAt(x, y + 1))
        {
          neighbors.Enqueue(GetNodeAt(x, y + 1));
          d2 = true;
        }
        if (IsWalkableAt(x - 1, y))
        {
          neighbors.Enqueue(GetNodeAt(x - 1, y));
          d3 = true;
        }

        //если диагонали не в счет - возвращаем список, не включая диагоналей
        if (diagonalMovement == DiagonalMovement.Never)
        {
          return neighbors;
        }

        else if (diagonalMovement == DiagonalMovement.OnlyWhenNoObstacles)
        {
          // With OnlyWhenNoObstacles a diagonal needs both adjacent sides open; with
          // IfAtMostOneObstacle either one is enough.
          d4 = d3 && d0;
          d5 = d0 && d1;
          d6 = d1 && d2;
          d7 = d2 && d3;
        }
        else if (diagonalMovement == DiagonalMovement.IfAtMostOneObstacle)
        {
          d4 = d3 || d0;
          d5 = d0 || d1;
          d6 = d1 || d2;
          d7 = d2 || d3;
        }
        else if (diagonalMovement == DiagonalMovement.Always)
        {
          d4 = true;
          d5 = true;
          d6 = true;
          d7 = true;
        }


        if (d4 && IsWalkableAt(x - 1, y - 1))
        {
          neighbors.Enqueue(GetNodeAt(x - 1, y - 1));
        }
        if (d5 && IsWalkableAt(x + 1, y - 1))
        {
          neighbors.Enqueue(GetNodeAt(x + 1, y - 1));
        }
        if (d6 && IsWalkableAt(x + 1, y + 1))
        {
          neighbors.Enqueue(GetNodeAt(x + 1, y + 1));
        }
        if (d7 && IsWalkableAt(x - 1, y + 1))
        {
          neighbors.Enqueue(GetNodeAt(x - 1, y + 1));
        }

        return neighbors;
      }

      public Queue<PathNode> GetPossibleJumps(PathNode node, GameField field)
      {
        Queue<PathNode> neighbors = new Queue<PathNode>(); //список ячеек вокруг
        int x = node.x, y = node.y;

        // In each of the eight directions, the cell two steps away is offered when the adjacent
        // cell holds a fence origin.
        if (IsFenceAt(x, y - 1) && IsWalkableAt(x, y - 2))
        {
          neighbors.Enqueue(GetNodeAt(x, y - 2));
        }
        if (IsFenceAt(x + 1, y) && IsWalkableAt(x + 2, y))
        {
          neighbors.Enqueue(GetNodeAt(x + 2, y));
        }
        if (IsFenceAt(x, y + 1) && IsWalkableAt(x, y + 2))
        {
          neighbors.Enqueue(GetNodeAt(x, y + 2));
        }
        if (IsFenceAt(x - 1, y) && IsWalkableAt(x - 2, y))
        {
          neighbors.Enqueue(GetNodeAt(x - 2, y));
        }

        if (IsFenceAt(x - 1, y - 1) && IsWalkableAt(x - 2, y - 2))
        {
          neighbors.Enqueue(GetNodeAt(x - 2, y - 2));
        }
        if (IsFenceAt(x + 1, y - 1) && IsWalkableAt(x + 2, y - 2))
        {
          neighbors.Enqueue(GetNodeAt(x + 2, y - 2));
        }
        if (IsFenceAt(x + 1, y + 1) && IsWalkableAt(x + 2, y + 2))
        {
          neighbors.Enqueue(GetNodeAt(x + 2, y + 2));
        }
        if (IsFenceAt(x - 1, y + 1) && IsWalkableAt(x - 2, y + 2))
        {
          neighbors.Enqueue(GetNodeAt(x - 2, y + 2));
        }

        return neighbors;
      }
    }
  }
}
