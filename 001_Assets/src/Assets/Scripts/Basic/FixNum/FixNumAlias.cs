// 技能系统(DALRITRO.AbilitySystem.*)中写作 FixNum.Fix
global using FixNum = DALRITRO.Basic.FixNum;
