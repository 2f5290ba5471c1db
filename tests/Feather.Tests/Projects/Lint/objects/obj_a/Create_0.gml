Max_HP = 3;
